/*
 * Handles the config subcommand: with no arguments it prompts for an API key, "show" prints the
 * current settings, and "set <key> <value>" changes one setting. Each branch loads the stored
 * settings with ConfigStore.Load. Branches that change settings edit them in memory and write them
 * back with ConfigStore.Save. The returned int is the exit code: 0 on success, 1 for unrecognised
 * input.
 */
using GarreNia.Cli.Utils;

namespace GarreNia.Cli.Commands;

internal static class ConfigCommand
{
    public static int Run(string[] args)
    {
        if (args.Length == 0)
        {
            return InteractiveSetup();
        }

        if (args[0] == "show")
        {
            return Show();
        }

        // "set" with fewer than two following arguments falls through to the usage error.
        // Arguments after the value are ignored.
        if (args[0] == "set" && args.Length >= 3)
        {
            return Set(args[1], args[2]);
        }

        ConsoleOutput.Error("Unknown config command. Usage: fling config [show | set key <value>]");
        return 1;
    }

    private static int InteractiveSetup()
    {
        var config = ConfigStore.Load();

        ConsoleOutput.Info("GarreNia CLI Setup");
        ConsoleOutput.Info(new string('-', 30));
        ConsoleOutput.Info("Server: https://app.sharehost.example");
        Console.Write("API Key: ");
        // If input ends (null) or the key is blank after trimming, the existing key is kept, but
        // the settings are still saved.
        var apiKey = Console.ReadLine()?.Trim();
        if (!string.IsNullOrEmpty(apiKey))
        {
            config.ApiKey = apiKey;
        }

        ConfigStore.Save(config);
        ConsoleOutput.Success("Configuration saved.");
        return 0;
    }

    private static int Show()
    {
        var config = ConfigStore.Load();
        ConsoleOutput.Info("  Server     : https://app.sharehost.example");
        ConsoleOutput.Info($"  API Key    : {ConfigStore.MaskApiKey(config.ApiKey)}");
        ConsoleOutput.Info($"  Duplicates : {(config.CheckDuplicates ? "check" : "skip")}");
        ConsoleOutput.Info($"  Clipboard  : {(config.AutoCopyClipboard ? "auto-copy" : "disabled")}");
        return 0;
    }

    private static int Set(string key, string value)
    {
        var config = ConfigStore.Load();
        // Key names match case-insensitively, but the boolean values below are compared exactly.
        switch (key.ToLowerInvariant())
        {
            case "key" or "apikey" or "api-key":
                config.ApiKey = value;
                break;
            case "duplicates" or "check-duplicates":
                // Any value other than the three accepted strings sets false, so "no", "on" and
                // "TRUE" all disable the check.
                config.CheckDuplicates = value is "true" or "yes" or "1";
                break;
            case "clipboard" or "auto-copy":
                config.AutoCopyClipboard = value is "true" or "yes" or "1";
                break;
            default:
                ConsoleOutput.Error($"Unknown config key: {key}");
                ConsoleOutput.Info("Valid keys: key, duplicates, clipboard");
                return 1;
        }

        ConfigStore.Save(config);
        ConsoleOutput.Success($"Config '{key}' updated.");
        return 0;
    }
}
