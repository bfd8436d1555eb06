/*
 * Uploads one file. It checks that the file exists and is non-empty, requires an API key and
 * computes the file's SHA-256. It can then ask the server whether that hash is already stored. On
 * a duplicate hit it reports the existing URL without uploading. Otherwise it streams the file
 * through ApiClient.Upload with a progress callback and times the call. OutputResult prints the
 * result as JSON, as the bare URL in quiet mode, or as readable lines. CopyAndNotify copies the
 * URL when auto-copy is enabled and noCopy is not set.
 */
using System.Diagnostics;
using System.Text.Json;
using GarreNia.Cli.Models;
using GarreNia.Cli.Services;
using GarreNia.Cli.Utils;

namespace GarreNia.Cli.Commands;

internal static class UploadCommand
{
    public static async Task<int> RunAsync(string filePath, bool noCheck, bool noCopy)
    {
        if (!File.Exists(filePath))
        {
            ConsoleOutput.Error($"File not found: {filePath}");
            return 1;
        }

        var fileInfo = new FileInfo(filePath);
        if (fileInfo.Length == 0)
        {
            ConsoleOutput.Error("Cannot upload an empty file.");
            return 1;
        }

        var config = ConfigStore.Load();
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            ConsoleOutput.Error("No API key configured. Run 'fling config' to set up.");
            return 1;
        }

        using var client = new ApiClient(config);

        ConsoleOutput.Info($"Preparing {fileInfo.Name} ({ProgressBar.FormatSize(fileInfo.Length)})");

        // The hash is computed even when duplicate checking is off, because Upload also takes it.
        var hash = await FileHasher.ComputeSha256Async(filePath);

        // Check duplicate first
        if (config.CheckDuplicates && !noCheck)
        {
            ConsoleOutput.Info("Checking for duplicates...");
            var checkResult = await client.CheckDuplicate(hash);
            // A null, unsuccessful or data-less check result is not treated as an error, and the
            // upload simply goes ahead.
            if (checkResult?.Success == true && checkResult.Data is not null)
            {
                if (checkResult.Data.Exists)
                {
                    var dupUrl = checkResult.Data.Url!;
                    // A missing expiry is stored as DateTime.MinValue, which OutputResult reads as
                    // "print no expiry line".
                    OutputResult(new UploadResponseData
                    {
                        Url = dupUrl,
                        IsDuplicate = true,
                        ExpiresAt = checkResult.Data.ExpiresAt ?? DateTime.MinValue,
                        FileName = fileInfo.Name,
                        FileSize = fileInfo.Length,
                    });

                    if (config.AutoCopyClipboard && !noCopy)
                        CopyAndNotify(dupUrl);

                    return 0;
                }
            }
        }

        // Upload with streaming progress
        ProgressBar? progress = !ConsoleOutput.JsonMode && !ConsoleOutput.QuietMode
            ? ConsoleOutput.CreateProgressBar("Uploading", fileInfo.Length)
            : null;
        // The stopwatch covers only the upload call, so the reported time excludes hashing and the
        // duplicate check.
        var sw = Stopwatch.StartNew();

        // When JSON or quiet mode leaves progress null, the callback does nothing.
        var response = await client.Upload(filePath, hash, onProgress: bytesRead => progress?.Update(bytesRead));

        sw.Stop();
        progress?.Complete();

        if (response is null)
        {
            ConsoleOutput.Error("Upload failed: no response from server.");
            return 1;
        }

        // Prints the server's error message if present, and adds an upgrade prompt when the
        // response carries upgrade details.
        if (!response.Success)
        {
            ConsoleOutput.Error(response.Error?.Message ?? "Upload failed.");
            if (response.Upgrade is not null)
            {
                ConsoleOutput.UpgradePrompt(response.Upgrade.NextPlan, response.Upgrade.NextPlanLimit, response.Upgrade.UpgradeUrl);
            }

            return 1;
        }

        // Data is taken as non-null once Success is true.
        OutputResult(response.Data!, sw.Elapsed);

        if (config.AutoCopyClipboard && !noCopy)
            CopyAndNotify(response.Data!.Url);

        return 0;
    }

    private static void OutputResult(UploadResponseData data, TimeSpan? elapsed = null)
    {
        if (ConsoleOutput.JsonMode)
        {
            // Wraps the data in a success envelope serialized through the source-generated
            // JsonContext type info. Duplicate hits and fresh uploads therefore produce the same
            // JSON shape.
            var json = JsonSerializer.Serialize(
                new ApiResponse<UploadResponseData> { Success = true, Data = data },
                JsonContext.Default.ApiResponseUploadResponseData);
            ConsoleOutput.Raw(json);
        }
        else if (ConsoleOutput.QuietMode)
        {
            ConsoleOutput.Raw(data.Url);
        }
        else
        {
            if (data.IsDuplicate)
                ConsoleOutput.Warning("File already uploaded (duplicate detected).");
            ConsoleOutput.Url(data.Url);
            if (data.ExpiresAt != DateTime.MinValue)
                ConsoleOutput.Info($"Expires: {data.ExpiresAt:yyyy-MM-dd HH:mm} UTC");
            // Only the fresh-upload path passes elapsed, so duplicate results show no timing line.
            if (elapsed.HasValue)
                ConsoleOutput.Info($"Completed in {elapsed.Value.TotalSeconds:F1}s");
        }
    }

    private static void CopyAndNotify(string url)
    {
        ClipboardService.Copy(url);
        ConsoleOutput.Info("URL copied to clipboard.");
    }
}
