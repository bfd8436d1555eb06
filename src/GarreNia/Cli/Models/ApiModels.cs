namespace GarreNia.Cli.Models;

/// <summary>
/// The envelope of every API answer: Data on success, Error (and for a plan limit, Upgrade) on
/// failure.
/// </summary>
internal sealed class ApiResponse<T>
{
    public bool Success { get; set; }
    public T? Data { get; set; }
    public ApiError? Error { get; set; }
    public UpgradeInfo? Upgrade { get; set; }
}

internal sealed class ApiError
{
    public string Message { get; set; } = "";
}

internal sealed class UpgradeInfo
{
    public string NextPlan { get; set; } = "";
    /// <summary>The next plan's file size limit in bytes.</summary>
    public long NextPlanLimit { get; set; }
    public string UpgradeUrl { get; set; } = "";
}

internal sealed class UploadResponseData
{
    public string Url { get; set; } = "";
    public bool IsDuplicate { get; set; }
    public DateTime ExpiresAt { get; set; }
    public string FileName { get; set; } = "";
    public long FileSize { get; set; }
}

internal sealed class CheckResponseData
{
    public bool Exists { get; set; }
    public string? Url { get; set; }
    public DateTime? ExpiresAt { get; set; }
}

/// <summary>The status check only needs the envelope's Success flag.</summary>
internal sealed class StatusResponseData;

internal sealed class ChunkedUploadInitRequest
{
    public string FileName { get; set; } = "";
    public long FileSize { get; set; }
    public string Hash { get; set; } = "";
}

internal sealed class ChunkedUploadInitResponse
{
    public string UploadId { get; set; } = "";
    public int ChunkSize { get; set; }
}
