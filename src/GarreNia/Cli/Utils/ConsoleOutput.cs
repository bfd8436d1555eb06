namespace GarreNia.Cli.Utils;

/// <summary>
/// Writes everything the CLI shows. Messages go to stdout, warnings and errors to stderr. In JSON
/// mode messages move to stderr and in quiet mode they are not shown, so stdout holds only what
/// Raw writes.
/// </summary>
internal static class ConsoleOutput
{
    public static bool JsonMode { get; set; }
    public static bool QuietMode { get; set; }

    public static void Info(string message) => Message(message);
    public static void Success(string message) => Message(message);
    public static void Url(string url) => Message(url);
    public static void Warning(string message) => Console.Error.WriteLine($"Warning: {message}");
    public static void Error(string message) => Console.Error.WriteLine($"Error: {message}");
    public static void Raw(string text) => Console.Out.WriteLine(text);

    public static void UpgradePrompt(string nextPlan, long nextPlanLimit, string upgradeUrl) =>
        Console.Error.WriteLine(
            $"Upgrade to {nextPlan} to upload files up to {ProgressBar.FormatSize(nextPlanLimit)}: {upgradeUrl}");

    /// <summary>Gives no bar in JSON or quiet mode.</summary>
    public static ProgressBar? CreateProgressBar(string label, long total) =>
        JsonMode || QuietMode ? null : new ProgressBar(label, total);

    private static void Message(string text)
    {
        if (!QuietMode)
            (JsonMode ? Console.Error : Console.Out).WriteLine(text);
    }
}
