// Replacement for the event server that the app talks to at CONSTANT.APISERVER: an ASP.NET Core
// minimal API on 127.0.0.1 with only the routes the app calls, answering with the shapes of the
// app's model classes. It works on the data folder given with --data: init.json, one folder per
// event with its event.json beside its template and sticker files; it writes users, history,
// uploads, final files, outbox, print queue and logs there.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SkiaSharp;

var data = Arg(args, "--data") ?? "data";
var name = Arg(args, "--name");
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var store = new Store(Path.GetFullPath(data));
if (!File.Exists(store.Path("init.json")))
	Console.Error.WriteLine($"No init.json in the data folder {Path.GetFullPath(data)}");

app.MapGet("/api/jalrerex/init", () => Results.Text(File.ReadAllText(store.Path("init.json")), "application/json"));

app.MapPost("/api/jalrerex/hashtag", async (HttpRequest req) =>
{
	var tag = (await Body(req))?["Tags"]?.GetValue<string>()?.Trim().TrimStart('#').ToLower() ?? "";
	var found = store.Events().Where(e => Tags(e.Value).Contains(tag)).Select(e => Project(req, e.Key, e.Value)).ToList();
	return Results.Json(found);
});

app.MapGet("/events/{id}/jalrerex", (string id, string savelog, string qrdata) =>
{
	var ev = store.Event(id);
	if (ev == null)
		return Error(404, "Event not found");
	if (savelog == "true")
		store.Append("logs.json", new JsonObject { ["Type"] = "QR", ["IdObject"] = id, ["ValueAfter"] = qrdata, ["CreateDate"] = DateTime.UtcNow });
	return Results.Json(ev);
});

app.MapGet("/uploads/projects/{id}/{**file}", (string id, string file) =>
{
	var path = store.SafePath(store.Folder(id), file) is string p && File.Exists(p) ? p : store.SafePath("uploads", id, file);
	return path != null && File.Exists(path) ? Results.File(path, Mime(path)) : Error(404, "File not found");
});

app.MapPost("/api/jalrerex/upload", async (HttpRequest req) =>
{
	var form = await req.ReadFormAsync();
	var file = form.Files["file"];
	var dest = store.SafePath(new[] { "uploads" }.Concat(((string)form["dest"] ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries)).Append(Path.GetFileName(file?.FileName ?? "")).ToArray());
	if (file == null || dest == null)
		return Error(400, "No file");
	Directory.CreateDirectory(Path.GetDirectoryName(dest));
	using (var stream = File.Create(dest))
		await file.CopyToAsync(stream);
	return Results.Json(new { Filename = Path.GetFileName(dest) });
});

app.MapPost("/api/jalrerex/generate_finalfiles", async (HttpRequest req, string skipapplytemplate) =>
{
	var param = await Body(req);
	var id = (string)param["IdProject"];
	var fileName = Path.GetFileName((string)param["FileName"] ?? "");
	var ev = store.Event(id);
	var clean = ev == null ? null : Directory.GetFiles(store.Path("uploads", id), fileName, SearchOption.AllDirectories).FirstOrDefault();
	if (clean == null)
		return Error(404, "Uploaded image not found");
	var main = Path.Combine(Path.GetDirectoryName(clean), fileName.Replace("_[CLEAN]", "_main"));
	var template = skipapplytemplate == "true" ? null : Templates(ev).LastOrDefault();
	Compose(clean, template == null ? null : store.SafePath(store.Folder(id), template), main);
	store.Append("sets.json", new JsonObject
	{
		["IdProject"] = id, ["Code"] = (string)param["IdQr"], ["Caption"] = (string)param["Caption"],
		["IsPrivate"] = (bool?)param["IsPrivate"] ?? false, ["IsPrint"] = (bool?)param["IsPrint"] ?? false,
		["Clean"] = Path.GetRelativePath(store.Path("uploads"), clean), ["Main"] = Path.GetRelativePath(store.Path("uploads"), main),
		["CreateDate"] = DateTime.UtcNow
	});
	return Results.Json(new { Filename = Path.GetFileName(main) });
});

app.MapGet("/api/jalrerex/project/{id}/{code}", (string id, string code) =>
	store.Set(id, code) != null && store.Event(id) is JsonObject ev ? Results.Json(ev) : Error(404, "Your image is not available yet"));

app.MapGet("/api/jalrerex/otherimages/{id}", (HttpRequest req, string id) =>
	Results.Json(store.List("sets.json").Where(s => (string)s["IdProject"] == id && !((bool?)s["IsPrivate"] ?? false))
		.Select(s => $"{req.Host}/uploads/projects/{s["Main"]}").ToList()));

app.MapPost("/api/jalrerex/send_email", async (HttpRequest req) =>
{
	var param = await Body(req);
	var set = store.Set((string)param["IdProject"], (string)param["Code"]);
	if (set == null)
		return Error(404, "Image not found");
	var links = new[] { set["Main"], set["Clean"] }.Select(f => $"http://{req.Host}/uploads/projects/{f}");
	store.Write(Path.Combine("outbox", $"{DateTime.UtcNow.Ticks}.txt"), $"To: {param["Email"]}\nSubject: Your photos {param["Code"]}\n\n{string.Join("\n", links)}\n");
	return Results.Json(new { Message = "Email sent" });
});

app.MapPost("/api/jalrerex/print", async (HttpRequest req) =>
{
	var param = await Body(req);
	var file = Path.GetFileName((string)param["FileName"] ?? "");
	if (file.Length == 0 || !store.List("sets.json").Any(s => Path.GetFileName((string)s["Main"]) == file || Path.GetFileName((string)s["Clean"]) == file))
		return Error(404, "The image can't be found for printing");
	store.Append("printqueue.json", new JsonObject { ["IdPt"] = (int?)param["IdPt"] ?? 0, ["IdImage"] = (string)param["IdImage"], ["FileName"] = file, ["CreateDate"] = DateTime.UtcNow });
	return Results.Json(new { Message = "Queued" });
});

app.MapPost("/api/jalrerex/captureshare", async (HttpRequest req) =>
{
	store.Append("logs.json", await Body(req));
	return Results.Json(new { Message = "Logged" });
});

app.MapGet("/api/jalrerex/history", (HttpRequest req) =>
	store.User(req) is JsonObject user ? Results.Json(store.List("history.json").Where(h => (string)h["IdUser"] == (string)user["Id"]).ToList()) : Error(401, "Authorization has been denied for this request."));

app.MapPost("/api/jalrerex/history", async (HttpRequest req) =>
{
	if (store.User(req) is not JsonObject user)
		return Error(401, "Authorization has been denied for this request.");
	var items = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()).AsArray().Select(i => i.DeepClone()).ToList();
	if (items.Any(i => string.IsNullOrEmpty((string)i["IdQr"])))
		return Error(400, "Every history item needs its IdQr.");
	foreach (var item in items)
	{
		item["IdUser"] = (string)user["Id"];
		store.Append("history.json", item);
	}
	return Results.Json(new { Message = "Saved" });
});

app.MapPost("/token", async (HttpRequest req) =>
{
	var form = await req.ReadFormAsync();
	var user = store.List("users.json").FirstOrDefault(u => string.Equals((string)u["Email"], form["username"], StringComparison.OrdinalIgnoreCase));
	if ((string)form["grant_type"] != "password" || user == null || (string)user["Password"] != Hash(form["password"]))
		return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 401);
	var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
	store.Append("tokens.json", new JsonObject { ["Token"] = token, ["IdUser"] = (string)user["Id"] });
	var oauthUser = new JsonObject { ["Id"] = (string)user["Id"], ["FirstName"] = (string)user["FirstName"], ["LastName"] = (string)user["LastName"], ["Email"] = (string)user["Email"] };
	return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 1209599, user = oauthUser.ToJsonString() });
});

app.MapPost("/api/account/register", async (HttpRequest req) =>
{
	var param = await Body(req);
	var email = (string)param["AspNetUser"]?["Email"];
	if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty((string)param["Password"]))
		return Error(400, "Email and password are required");
	if (store.List("users.json").Any(u => string.Equals((string)u["Email"], email, StringComparison.OrdinalIgnoreCase)))
		return Error(400, $"Email {email} is already taken.");
	store.Append("users.json", new JsonObject
	{
		["Id"] = Guid.NewGuid().ToString(), ["Email"] = email, ["Password"] = Hash((string)param["Password"]),
		["FirstName"] = (string)param["AspNetUserProfile"]?["FirstName"], ["LastName"] = (string)param["AspNetUserProfile"]?["LastName"]
	});
	return Results.Json(new { Message = "Registered" });
});

app.MapPost("/api/account/update", async (HttpRequest req) =>
{
	if (store.User(req) is not JsonObject user)
		return Error(401, "Authorization has been denied for this request.");
	var param = await Body(req);
	var users = store.List("users.json");
	var stored = users.First(u => (string)u["Id"] == (string)user["Id"]);
	if (!string.IsNullOrEmpty((string)param["Password"]))
	{
		if ((string)stored["Password"] != Hash((string)param["Currentpassword"]))
			return Error(400, "Incorrect password.");
		stored["Password"] = Hash((string)param["Password"]);
	}
	stored["FirstName"] = (string)param["AspNetUserProfile"]?["FirstName"] ?? (string)stored["FirstName"];
	stored["LastName"] = (string)param["AspNetUserProfile"]?["LastName"] ?? (string)stored["LastName"];
	store.Save("users.json", users);
	return Results.Json(new { Message = "Updated" });
});

app.MapGet("/api/general/check", (string ip) => name == null ? Error(404, "Not a print server") : Results.Json($"lolprint:{name}:{ip}"));

// GET {id}/{code}/?isapprequest=true[&sessionid]: the photo set as a MobileAppModel.
app.MapGet("/{id}/{code}", (HttpRequest req, string id, string code, string sessionid) =>
{
	var set = store.Set(id, code);
	var ev = store.Event(id);
	if (set == null || ev == null)
		return Error(404, "Your image is not available yet");
	var url = (string f) => $"http://{req.Host}/uploads/projects/{f}";
	var images = new[] { (string)set["Clean"], (string)set["Main"] }.Select(f => new { Filename = Path.GetFileName(f), Url = url(f) }).ToList();
	var video = "";
	var frames = string.IsNullOrEmpty(sessionid) ? null : store.SafePath("uploads", id, (string)ev["Template"]?["Name"] ?? "", "temp", sessionid);
	if (frames != null && Directory.Exists(frames))
	{
		var avi = Path.Combine(Path.GetDirectoryName(store.Path("uploads", (string)set["Main"])), code + ".avi");
		MotionJpeg.Write(Directory.GetFiles(frames).OrderBy(f => f, StringComparer.Ordinal).ToList(), avi, 14);
		video = url(Path.GetRelativePath(store.Path("uploads"), avi));
	}
	using var size = SKBitmap.Decode(store.Path("uploads", (string)set["Main"]));
	return Results.Json(new { IsActive = true, ProjectName = (string)ev["Project"]?["Name"], Images = images, Video = new { Filename = Path.GetFileName(video), Url = video }, Width = size.Width, Height = size.Height });
});

app.Run();

static string Arg(string[] args, string key) => Array.IndexOf(args, key) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;

static IResult Error(int status, string message) => Results.Json(new { Message = message }, statusCode: status);

static async Task<JsonNode> Body(HttpRequest req) => JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());

static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? "")));

static string Mime(string path) => Path.GetExtension(path).ToLower() switch { ".png" => "image/png", ".avi" => "video/x-msvideo", _ => "image/jpeg" };

static List<string> Split(string files) => (files ?? "").Split(',', ';').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();

static List<string> Templates(JsonNode ev) => Split((string)ev["TemplateFile"]);

static List<string> Tags(JsonNode ev) => Split((string)ev["Project"]?["Tags"]).Select(t => t.TrimStart('#').ToLower()).ToList();

static object Project(HttpRequest req, string folder, JsonNode ev) => new
{
	Url = $"http://{req.Host}/events/{folder}",
	Title = (string)ev["Title"] ?? (string)ev["Project"]?["Name"],
	Description = (string)ev["Description"],
	Date = (DateTime?)ev["Date"] ?? DateTime.UtcNow.Date,
	EndDate = (DateTime?)ev["EndDate"],
	QrData = (string)ev["QrData"]
};

/// <summary>Writes the photo as main, with the frame template drawn over it when one is given.</summary>
static void Compose(string photoPath, string templatePath, string mainPath)
{
	using var photo = SKBitmap.Decode(photoPath);
	using var surface = SKSurface.Create(new SKImageInfo(photo.Width, photo.Height));
	surface.Canvas.DrawBitmap(photo, 0, 0);
	if (templatePath != null && File.Exists(templatePath))
	{
		using var template = SKBitmap.Decode(templatePath);
		using var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium };
		surface.Canvas.DrawBitmap(template, new SKRect(0, 0, photo.Width, photo.Height), paint);
	}
	using var image = surface.Snapshot();
	using var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 90);
	using var stream = File.Create(mainPath);
	jpeg.SaveTo(stream);
}

/// <summary>The data folder: events, and the JSON lists the server keeps.</summary>
class Store
{
	readonly string root;
	readonly object gate = new object();

	public Store(string root)
	{
		this.root = root;
	}

	public string Path(params string[] parts) => System.IO.Path.Combine(new[] { root }.Concat(parts).ToArray());

	/// <summary>The path, or null when a part would leave the data folder.</summary>
	public string SafePath(params string[] parts)
	{
		if (parts.Any(p => p == null || p.Contains("..") || p.Contains('\\')))
			return null;
		var full = System.IO.Path.GetFullPath(Path(parts));
		return full.StartsWith(root + System.IO.Path.DirectorySeparatorChar) ? full : null;
	}

	/// <summary>The events by folder name.</summary>
	public IEnumerable<KeyValuePair<string, JsonNode>> Events() => Directory.GetDirectories(root)
		.Where(d => File.Exists(System.IO.Path.Combine(d, "event.json")))
		.Select(d => new KeyValuePair<string, JsonNode>(System.IO.Path.GetFileName(d), JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(d, "event.json")))));

	/// <summary>The folder of the event whose IdProject is id, else id.</summary>
	public string Folder(string id) => Events().Where(e => (string)e.Value["Project"]?["IdProject"] == id).Select(e => e.Key).FirstOrDefault() ?? id;

	/// <summary>The event whose folder, or else whose IdProject, is id.</summary>
	public JsonNode Event(string id) => (SafePath(id, "event.json") is string f && File.Exists(f) ? JsonNode.Parse(File.ReadAllText(f)) : null)
		?? Events().Select(e => e.Value).FirstOrDefault(e => (string)e["Project"]?["IdProject"] == id);

	public JsonObject Set(string id, string code) => List("sets.json").FirstOrDefault(s => (string)s["IdProject"] == id && string.Equals((string)s["Code"], code, StringComparison.OrdinalIgnoreCase)) as JsonObject;

	public JsonObject User(HttpRequest req)
	{
		var auth = (string)req.Headers.Authorization ?? "";
		var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
		var id = List("tokens.json").Where(t => (string)t["Token"] == token).Select(t => (string)t["IdUser"]).FirstOrDefault();
		return id == null ? null : List("users.json").FirstOrDefault(u => (string)u["Id"] == id) as JsonObject;
	}

	public List<JsonNode> List(string file)
	{
		lock (gate)
		{
			var path = Path(file);
			return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsArray().Select(n => n.DeepClone()).ToList() : new List<JsonNode>();
		}
	}

	public void Save(string file, List<JsonNode> items)
	{
		lock (gate)
			File.WriteAllText(Path(file), new JsonArray(items.Select(i => i.DeepClone()).ToArray()).ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
	}

	public void Append(string file, JsonNode item)
	{
		lock (gate)
		{
			var items = List(file);
			items.Add(item);
			Save(file, items);
		}
	}

	public void Write(string file, string text)
	{
		var path = Path(file);
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}
}
