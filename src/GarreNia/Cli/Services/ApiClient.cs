using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using GarreNia.Cli.Models;

namespace GarreNia.Cli.Services;

/// <summary>
/// Calls the file-sharing API at https://app.sharehost.example, or at the base address that the
/// GARRENIA_SERVER environment variable names. The API key goes with each request as a bearer
/// token. A call that gets no readable answer gives null (CheckStatus: false).
/// </summary>
internal sealed class ApiClient : IDisposable
{
    private const string DefaultServer = "https://app.sharehost.example";
    private readonly HttpClient _http;

    public ApiClient(AppConfig config)
    {
        var server = Environment.GetEnvironmentVariable("GARRENIA_SERVER");
        _http = new HttpClient { BaseAddress = new Uri(string.IsNullOrEmpty(server) ? DefaultServer : server) };
        if (!string.IsNullOrEmpty(config.ApiKey))
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.ApiKey);
    }

    public async Task<bool> CheckStatus() =>
        (await Read(_http.GetAsync("api/status"), JsonContext.Default.ApiResponseStatusResponseData))?.Success == true;

    public Task<ApiResponse<CheckResponseData>?> CheckDuplicate(string hash) =>
        Read(_http.GetAsync($"api/check/{hash}"), JsonContext.Default.ApiResponseCheckResponseData);

    /// <summary>
    /// Announces the file, then sends it in parts of the size the server asks for; the answer to
    /// the last part holds the link. A refused announcement comes back as a failed response with
    /// its error and upgrade details.
    /// </summary>
    public async Task<ApiResponse<UploadResponseData>?> Upload(string filePath, string hash, Action<long> onProgress)
    {
        var file = new FileInfo(filePath);
        var request = new ChunkedUploadInitRequest { FileName = file.Name, FileSize = file.Length, Hash = hash };
        var init = await Read(
            _http.PostAsJsonAsync("api/upload/init", request, JsonContext.Default.ChunkedUploadInitRequest),
            JsonContext.Default.ApiResponseChunkedUploadInitResponse);
        if (init is null) return null;
        if (!init.Success || init.Data is null)
            return new ApiResponse<UploadResponseData> { Error = init.Error, Upgrade = init.Upgrade };

        await using var stream = file.OpenRead();
        var buffer = new byte[init.Data.ChunkSize];
        ApiResponse<UploadResponseData>? answer = null;
        long sent = 0;
        int read;
        while ((read = await stream.ReadAtLeastAsync(buffer, buffer.Length, throwOnEndOfStream: false)) > 0)
        {
            answer = await Read(
                _http.PostAsync($"api/upload/{init.Data.UploadId}", new ByteArrayContent(buffer, 0, read)),
                JsonContext.Default.ApiResponseUploadResponseData);
            if (answer?.Success != true) return answer;
            sent += read;
            onProgress(sent);
        }

        return answer;
    }

    /// <summary>
    /// Gives the file's stream, its name from Content-Disposition and its length from
    /// Content-Length (-1 when unknown), or null for an unknown or expired code.
    /// </summary>
    public async Task<(Stream Stream, string? FileName, long Length)?> Download(string shortCode)
    {
        try
        {
            var response = await _http.GetAsync($"s/{shortCode}", HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode) return null;

            var headers = response.Content.Headers;
            var fileName = headers.ContentDisposition?.FileNameStar ?? headers.ContentDisposition?.FileName?.Trim('"');
            return (await response.Content.ReadAsStreamAsync(), fileName, headers.ContentLength ?? -1);
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    public void Dispose() => _http.Dispose();

    private static async Task<T?> Read<T>(Task<HttpResponseMessage> send, JsonTypeInfo<T> type) where T : class
    {
        try
        {
            using var response = await send;
            return await response.Content.ReadFromJsonAsync(type);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            return null;
        }
    }
}
