using System.Text.Json;
using GarreNia.Cli.Models;

namespace GarreNia.Cli.Utils;

/// <summary>
/// Keeps the AppConfig as JSON in the user's config folder; with no file there a new config is
/// used.
/// </summary>
internal static class ConfigStore
{
    private static string ConfigPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "garrenia",
        "config.json");

    public static AppConfig Load() => File.Exists(ConfigPath)
        ? JsonSerializer.Deserialize(File.ReadAllText(ConfigPath), JsonContext.Default.AppConfig) ?? new AppConfig()
        : new AppConfig();

    public static void Save(AppConfig config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config, JsonContext.Default.AppConfig));
    }

    /// <summary>
    /// Shows only the first and last four characters of a key, for example "abcd...wxyz"; a key of
    /// eight characters or fewer is all stars.
    /// </summary>
    public static string MaskApiKey(string? apiKey) =>
        string.IsNullOrEmpty(apiKey) ? "(not set)"
        : apiKey.Length <= 8 ? new string('*', apiKey.Length)
        : $"{apiKey[..4]}...{apiKey[^4..]}";
}
