/*
 * Checks that an API key is configured and prints the fixed server address and the masked key. It
 * then asks ApiClient.CheckStatus to confirm the server is reachable. The exit code is 0 only when
 * that call returns true.
 */
using GarreNia.Cli.Services;
using GarreNia.Cli.Utils;

namespace GarreNia.Cli.Commands;

internal static class StatusCommand
{
    public static async Task<int> RunAsync()
    {
        var config = ConfigStore.Load();

        if (string.IsNullOrEmpty(config.ApiKey))
        {
            ConsoleOutput.Error("No API key configured. Run 'fling config' to set up.");
            return 1;
        }

        ConsoleOutput.Info("Server: https://app.sharehost.example");
        ConsoleOutput.Info($"API Key: {ConfigStore.MaskApiKey(config.ApiKey)}");
        ConsoleOutput.Info("Checking connectivity...");

        using var client = new ApiClient(config);
        var ok = await client.CheckStatus();
        if (ok)
        {
            ConsoleOutput.Success("Connected. API key is valid.");
            return 0;
        }

        ConsoleOutput.Error("Could not reach server or API key is invalid.");
        return 1;
    }
}
