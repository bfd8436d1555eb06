// Stands in for the file-sharing service that the fling CLI talks to, which cannot be had here.
// Written from the CLI's ApiClient calls alone. Start options (besides --urls):
//   --keys k1,k2       the API keys it accepts (others get 401)
//   --max-size BYTES   the largest file it takes (default 10485760)
//   --keep-minutes M   how long it keeps a file (default 1440)
//   --data DIR         where uploads are kept (default: a new temporary folder)
using System.Collections.Concurrent;
using System.Security.Cryptography;

ShareHost.Create(args).Run();

public static class ShareHost
{
    private const int ChunkSize = 1024 * 1024;

    private sealed record Upload(string Key, string Name, long Size, string Hash, string Path);
    private sealed record Stored(string Key, string Name, string Hash, string Path, DateTime ExpiresAt);

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var config = app.Configuration;
        var keys = (config["keys"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        var maxSize = config.GetValue("max-size", 10L * 1024 * 1024);
        var keep = TimeSpan.FromMinutes(config.GetValue("keep-minutes", 1440.0));
        var data = Directory.CreateDirectory(config["data"] ?? Directory.CreateTempSubdirectory("sharehost").FullName).FullName;
        var uploads = new ConcurrentDictionary<string, Upload>();
        var files = new ConcurrentDictionary<string, Stored>();

        string? KeyOf(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            var key = header.StartsWith("Bearer ") ? header["Bearer ".Length..] : "";
            return keys.Contains(key) ? key : null;
        }

        string LinkTo(HttpRequest request, string code) => $"{request.Scheme}://{request.Host}/s/{code}";
        IResult Fail(int status, string message, object? upgrade = null) =>
            Results.Json(new { success = false, error = new { message }, upgrade }, statusCode: status);
        IResult Denied() => Fail(401, "Invalid API key.");

        app.MapGet("/api/status", (HttpRequest request) =>
            KeyOf(request) is null ? Denied() : Results.Json(new { success = true, data = new { } }));

        app.MapGet("/api/check/{hash}", (HttpRequest request, string hash) =>
        {
            var key = KeyOf(request);
            if (key is null) return Denied();
            var (code, file) = files.FirstOrDefault(f =>
                f.Value.Key == key && f.Value.Hash == hash && f.Value.ExpiresAt > DateTime.UtcNow);
            return Results.Json(new
            {
                success = true,
                data = new { exists = file is not null, url = file is null ? null : LinkTo(request, code), expiresAt = file?.ExpiresAt },
            });
        });

        app.MapPost("/api/upload/init", (HttpRequest request, InitRequest init) =>
        {
            var key = KeyOf(request);
            if (key is null) return Denied();
            if (init.FileSize > maxSize)
            {
                return Fail(413, $"File is larger than your plan's limit of {maxSize} bytes.",
                    new { nextPlan = "Pro", nextPlanLimit = maxSize * 10, upgradeUrl = $"{request.Scheme}://{request.Host}/upgrade" });
            }

            var id = Guid.NewGuid().ToString("N");
            uploads[id] = new Upload(key, init.FileName, init.FileSize, init.Hash, Path.Combine(data, id));
            return Results.Json(new { success = true, data = new { uploadId = id, chunkSize = ChunkSize } });
        });

        // Appends one part; the part that completes the file stores it and answers with its link.
        app.MapPost("/api/upload/{id}", async (HttpRequest request, string id) =>
        {
            if (!uploads.TryGetValue(id, out var upload) || KeyOf(request) != upload.Key)
                return Fail(404, "Unknown upload.");

            await using (var file = new FileStream(upload.Path, FileMode.Append))
                await request.Body.CopyToAsync(file);

            var size = new FileInfo(upload.Path).Length;
            if (size < upload.Size) return Results.Json(new { success = true });
            uploads.TryRemove(id, out _);
            if (size > upload.Size) return Fail(400, "More data than announced.");

            var code = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789", 8);
            var stored = new Stored(upload.Key, upload.Name, upload.Hash, upload.Path, DateTime.UtcNow + keep);
            files[code] = stored;
            return Results.Json(new
            {
                success = true,
                data = new { url = LinkTo(request, code), isDuplicate = false, expiresAt = stored.ExpiresAt, fileName = upload.Name, fileSize = size },
            });
        });

        // Share links serve the file itself, to anyone, until it expires.
        app.MapGet("/s/{code}", (string code) =>
            files.TryGetValue(code, out var file) && file.ExpiresAt > DateTime.UtcNow
                ? Results.File(file.Path, "application/octet-stream", file.Name)
                : Results.NotFound());

        return app;
    }

    public sealed record InitRequest(string FileName, long FileSize, string Hash);
}
