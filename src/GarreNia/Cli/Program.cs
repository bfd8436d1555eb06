using GarreNia.Cli.Commands;
using GarreNia.Cli.Utils;

namespace GarreNia.Cli;

internal static class Program
{
    private const string Usage = """
        Usage: fling [--json] [--quiet] <command>
          config [show | set <key> <value>]
          status
          upload <file> [--no-check] [--no-copy]
          download <url|code> [-o <path>]
        """;

    /// <summary>
    /// Takes the global flags in front of the command, runs it and gives its exit code; no
    /// command, an unknown one or a missing argument prints the usage and gives 1.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        var start = 0;
        while (start < args.Length && args[start] is "--json" or "--quiet")
            start++;
        ConsoleOutput.JsonMode = args[..start].Contains("--json");
        ConsoleOutput.QuietMode = args[..start].Contains("--quiet");

        switch (args[start..])
        {
            case ["config", .. var configArgs]:
                return ConfigCommand.Run(configArgs);
            case ["status"]:
                return await StatusCommand.RunAsync();
            case ["upload", var file, .. var flags] when flags.All(f => f is "--no-check" or "--no-copy"):
                return await UploadCommand.RunAsync(file, flags.Contains("--no-check"), flags.Contains("--no-copy"));
            case ["download", var input]:
                return await DownloadCommand.RunAsync(input, "");
            case ["download", var input, "-o", var output]:
                return await DownloadCommand.RunAsync(input, output);
            default:
                Console.Error.WriteLine(Usage);
                return 1;
        }
    }
}
