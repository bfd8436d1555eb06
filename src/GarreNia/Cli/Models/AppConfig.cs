namespace GarreNia.Cli.Models;

/// <summary>
/// The saved settings. A new config checks for duplicates and copies links to the clipboard.
/// </summary>
internal sealed class AppConfig
{
    public string? ApiKey { get; set; }
    public bool CheckDuplicates { get; set; } = true;
    public bool AutoCopyClipboard { get; set; } = true;
}
