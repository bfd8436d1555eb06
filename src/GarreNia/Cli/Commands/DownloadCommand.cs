/*
 * Downloads a shared file. It turns a URL or short code into a short code and asks ApiClient for a
 * stream, a server file name and a length. It then copies the stream to disk in 81920-byte chunks,
 * updating a progress bar when the length is known. ResolveOutputPath and GetUniqueFilePath pick
 * the target path. They use the server name, or the short code as a fallback, and add a numbered
 * suffix when a file already exists. An explicit file path is used as given. Returns 0 once saved,
 * and 1 when the code cannot be parsed or the download yields null.
 */
using GarreNia.Cli.Models;
using GarreNia.Cli.Services;
using GarreNia.Cli.Utils;

namespace GarreNia.Cli.Commands;

internal static class DownloadCommand
{
    public static async Task<int> RunAsync(string input, string outputPath)
    {
        var shortCode = ShortCodeParser.Extract(input);
        if (string.IsNullOrEmpty(shortCode))
        {
            ConsoleOutput.Error("Invalid URL or shortcode.");
            return 1;
        }

        var config = ConfigStore.Load();
        using var client = new ApiClient(config);

        ConsoleOutput.Info($"Downloading {shortCode}...");
        var result = await client.Download(shortCode);

        if (result is null)
        {
            ConsoleOutput.Error("File not found or expired.");
            return 1;
        }

        var (stream, serverFileName, contentLength) = result.Value;
        // The discard binding keeps the response stream alive until the method ends and disposes
        // it after the copy loop.
        await using var _ = stream;

        // Determine output file path
        var targetPath = ResolveOutputPath(outputPath, serverFileName, shortCode);

        var dir = Path.GetDirectoryName(targetPath);
        // A bare file name has no directory part, so nothing is created. Otherwise missing parent
        // directories are created first.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        ProgressBar? progress = null;
        // Without a positive length there is nothing to scale the bar against. Progress then stays
        // null, and the loop's updates do nothing.
        if (contentLength > 0)
        {
            progress = ConsoleOutput.CreateProgressBar("Downloading", contentLength);
        }

        // File.Create overwrites an existing file. Only an explicit file path reaches here with a
        // name that was not checked for existence.
        await using var output = File.Create(targetPath);
        var buffer = new byte[81920];
        long totalRead = 0;

        int bytesRead;
        while ((bytesRead = await stream.ReadAsync(buffer)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, bytesRead));
            totalRead += bytesRead;
            progress?.Update(totalRead);
        }

        progress?.Complete();
        ConsoleOutput.Success($"Saved to {targetPath} ({ProgressBar.FormatSize(totalRead)})");
        return 0;
    }

    private static string ResolveOutputPath(string? outputPath, string? serverFileName, string shortCode)
    {
        // GetFileName drops any directory part of the server name, so "../a.txt" becomes "a.txt".
        // Empty, whitespace, "." and ".." fall back to the short code.
        var fileName = Path.GetFileName(serverFileName ?? string.Empty);
        if (string.IsNullOrWhiteSpace(fileName) || fileName is "." or "..")
            fileName = shortCode;

        if (string.IsNullOrEmpty(outputPath))
        {
            // Save to current directory with server filename
            return GetUniqueFilePath(Path.Combine(Directory.GetCurrentDirectory(), fileName));
        }

        // A path that is not an existing directory is used verbatim as the target file and is
        // never renamed.
        if (Directory.Exists(outputPath))
        {
            // Output is a directory - save there with server filename
            return GetUniqueFilePath(Path.Combine(outputPath, fileName));
        }

        // Output is a specific file path
        return outputPath;
    }

    private static string GetUniqueFilePath(string path)
    {
        if (!File.Exists(path)) return path;

        var dir = Path.GetDirectoryName(path)!;
        var name = Path.GetFileNameWithoutExtension(path);
        var ext = Path.GetExtension(path);

        // Counts up from 1 with no upper bound. If "report.pdf" and "report (1).pdf" both exist,
        // the result is "report (2).pdf".
        for (int i = 1; ; i++)
        {
            var candidate = Path.Combine(dir, $"{name} ({i}){ext}");
            if (!File.Exists(candidate)) return candidate;
        }
    }
}
