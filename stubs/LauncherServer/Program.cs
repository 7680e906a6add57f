// Stand-in für den Webserver des Spiels und sein Forum: beantwortet die Endpunkte aus
// src/MelleDor/AppConfig.json aus dem Ordner data/. Die Pfade hier müssen zu AppConfig.json passen.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
// Namen wie geschrieben ausgeben (FileName, plevel, latest_version), nicht in camelCase
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var data = Path.Combine(app.Environment.ContentRootPath, "data");
var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);

// Dateien zum Herunterladen: /files/game/..., /files/tools/..., /files/launcher/...
foreach (var area in new[] { "game", "tools", "launcher" })
{
    Directory.CreateDirectory(Path.Combine(data, area));
    app.UseStaticFiles(new StaticFileOptions
    {
        FileProvider = new PhysicalFileProvider(Path.Combine(data, area)),
        RequestPath = "/files/" + area,
        ServeUnknownFileTypes = true
    });
}

string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

// Liste {FileName, FileHash, DownloadUrl, Path} aller Dateien eines Bereichs, Hash wie PatchLogic.GetFileHash
object FileList(HttpRequest request, string area)
{
    var root = Path.Combine(data, area);
    return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Select(file =>
    {
        var relative = Path.GetRelativePath(root, file).Replace('\\', '/');
        using var stream = File.OpenRead(file);
        return new
        {
            FileName = Path.GetFileName(file),
            FileHash = Convert.ToHexStringLower(MD5.HashData(stream)),
            DownloadUrl = BaseUrl(request) + "files/" + area + "/" + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString)),
            Path = Path.GetDirectoryName(relative)?.Replace('\\', '/') ?? ""
        };
    }).ToList();
}

app.MapPost("/api/auth", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(Path.Combine(data, "users.json")), web)!;
    var user = users.FirstOrDefault(u => u.Username == form["username"] && u.Password == form["password"]);
    return Results.Json(new { plevel = user?.Plevel ?? 0 });
});

app.MapGet("/api/filesizes", (HttpRequest request) => Results.Json(FileList(request, "game")));
app.MapGet("/api/toolsizes", (HttpRequest request) => Results.Json(FileList(request, "tools")));

app.MapGet("/api/launcher/update", (HttpRequest request) =>
{
    var launcher = JsonSerializer.Deserialize<Launcher>(File.ReadAllText(Path.Combine(data, "launcher.json")), web)!;
    return Results.Json(new
    {
        latest_version = launcher.Version,
        download_url = BaseUrl(request) + "files/launcher/" + Uri.EscapeDataString(launcher.File),
        changelog = launcher.Changelog
    });
});

app.MapGet("/forum/news", () => Results.Text(File.ReadAllText(Path.Combine(data, "news.json")), "application/json; charset=utf-8"));
app.MapGet("/forum/patchnotes", () => Results.Text(File.ReadAllText(Path.Combine(data, "patchnotes.json")), "application/json; charset=utf-8"));

app.Run();

record User(string Username, string Password, int Plevel);
record Launcher(string Version, string File, string Changelog);
