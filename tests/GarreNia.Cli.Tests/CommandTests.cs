/*
 * Runs the CLI's Program.Main in-process against a ShareHost server started for each test on a
 * loopback port, then checks exit codes and the text written to stdout and stderr. InitializeAsync
 * works in a set order. HOME is pointed at a temporary folder first. The server is started next.
 * GARRENIA_SERVER is set from its bound URL only after that. Last, the key and clipboard setting
 * are saved through the CLI itself. Each command runs through Fling, which swaps the process-wide
 * Console streams, so every test shares both the console and the environment variables.
 */
using System.Text.Json;
using GarreNia.Cli;
using Microsoft.AspNetCore.Builder;

// The commands share the console, the environment and ConsoleOutput's modes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreNia.Cli.Tests;

/// <summary>
/// Runs fling's Program as a user does, against the stand-in server on a free loopback port, with
/// a temporary home folder and the clipboard off.
/// </summary>
public sealed class CommandTests : IAsyncLifetime
{
    /// <summary>
    /// The same key is given to the server's --keys and saved with config set key, so status passes
    /// until a test saves a different key.
    /// </summary>
    private const string Key = "test-key-0123456789";
    /// <summary>
    /// A new folder for each test instance holds the config home, the server's data and the test
    /// files, and DisposeAsync deletes it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("fling-cli").FullName;
    private WebApplication _server = null!;

    public async Task InitializeAsync()
    {
        // HOME is set before any command runs so the CLI's config is read and written under the
        // temporary folder, and XDG_CONFIG_HOME is cleared so no inherited value is in effect.
        Environment.SetEnvironmentVariable("HOME", _folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        // Port 0 lets the OS choose a free port. The 2,000,000-byte --max-size is the limit that
        // the 2,000,001-byte upload goes over and the 1,500,000-byte upload fits under.
        _server = ShareHost.Create(["--urls", "http://127.0.0.1:0", "--keys", Key, "--max-size", "2000000",
            "--data", Path.Combine(_folder, "server"), "--Logging:LogLevel:Default=None"]);
        await _server.StartAsync();
        // The real URL is only known after StartAsync binds the port, and Single expects exactly
        // one bound address.
        Environment.SetEnvironmentVariable("GARRENIA_SERVER", _server.Urls.Single());
        await Fling("", "config", "set", "key", Key);
        await Fling("", "config", "set", "clipboard", "false");
    }

    public async Task DisposeAsync()
    {
        // The server is disposed before the folder is deleted because its data directory lives
        // inside that folder.
        await _server.DisposeAsync();
        Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public async Task ConfigAsksForTheKeyShowsItMaskedAndSetsAFlag()
    {
        // The piped line answers the key prompt that a bare config command asks for.
        Assert.Equal(0, (await Fling("new-key-abcdefgh\n", "config")).Code);
        // The value no is expected to read back as skip in config show.
        Assert.Equal(0, (await Fling("", "config", "set", "duplicates", "no")).Code);

        var (code, output, _) = await Fling("", "config", "show");
        Assert.Equal(0, code);
        // The mask keeps the first four and last four characters, so new-key-abcdefgh becomes
        // new-...efgh.
        Assert.Contains("API Key    : new-...efgh", output);
        Assert.Contains("Duplicates : skip", output);
        Assert.Contains("Clipboard  : disabled", output);
    }

    [Fact]
    public async Task ConfigRefusesAnUnknownKeyAndAnIncompleteSet()
    {
        var (code, _, errors) = await Fling("", "config", "set", "colour", "red");
        Assert.Equal(1, code);
        Assert.Contains("Unknown config key: colour", errors);

        (code, _, errors) = await Fling("", "config", "set", "key");
        Assert.Equal(1, code);
        Assert.Contains("Unknown config command", errors);
    }

    [Fact]
    public async Task StatusAcceptsTheKeyAndRejectsAnother()
    {
        var (code, output, _) = await Fling("", "status");
        Assert.Equal(0, code);
        Assert.Contains("Connected. API key is valid.", output);

        await Fling("", "config", "set", "key", "wrong-key-000000");
        (code, _, var errors) = await Fling("", "status");
        Assert.Equal(1, code);
        Assert.Contains("Could not reach server or API key is invalid.", errors);
    }

    [Fact]
    public async Task UploadGivesALinkThenFindsTheDuplicateAndWritesJson()
    {
        var file = MakeFile("report.pdf", 1_500_000);

        var (code, output, _) = await Fling("", "upload", file);
        Assert.Equal(0, code);
        var url = output.Split('\n').Single(line => line.StartsWith("http://"));

        (code, output, var errors) = await Fling("", "upload", file);
        Assert.Equal(0, code);
        Assert.Contains(url, output);
        Assert.Contains("duplicate detected", errors);

        (code, output, _) = await Fling("", "--json", "upload", file, "--no-check");
        Assert.Equal(0, code);
        var data = JsonDocument.Parse(output).RootElement.GetProperty("data");
        Assert.NotEqual(url, data.GetProperty("url").GetString());
        Assert.Equal(1_500_000, data.GetProperty("fileSize").GetInt64());
    }

    [Fact]
    public async Task UploadOverTheLimitShowsTheErrorAndTheUpgrade()
    {
        var (code, output, errors) = await Fling("", "upload", MakeFile("big.iso", 2_000_001));

        Assert.Equal(1, code);
        Assert.DoesNotContain("http", output);
        Assert.Contains("Error: File is larger than your plan's limit", errors);
        Assert.Contains("Upgrade to Pro to upload files up to 19.1 MB: http", errors);
    }

    [Fact]
    public async Task UploadRefusesAnEmptyOrMissingFile()
    {
        var (code, _, errors) = await Fling("", "upload", MakeFile("empty.txt", 0));
        Assert.Equal(1, code);
        Assert.Contains("Cannot upload an empty file.", errors);

        (code, _, errors) = await Fling("", "upload", Path.Combine(_folder, "missing.txt"));
        Assert.Equal(1, code);
        Assert.Contains("File not found", errors);
    }

    [Fact]
    public async Task DownloadByLinkKeepsAnExistingFileAndByCodeWritesThePathGiven()
    {
        var file = MakeFile("notes.txt", 200_000);
        // With --quiet, stdout is expected to be only the link, so trimming it gives the URL.
        var url = (await Fling("", "--quiet", "upload", file)).Output.Trim();
        var folder = Directory.CreateDirectory(Path.Combine(_folder, "downloads")).FullName;
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "older");

        // An existing notes.txt in the target folder is left unchanged and the download is written
        // as notes (1).txt.
        Assert.Equal(0, (await Fling("", "download", url, "-o", folder)).Code);
        Assert.Equal("older", File.ReadAllText(Path.Combine(folder, "notes.txt")));
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, "notes (1).txt")));

        var target = Path.Combine(folder, "copy.bin");
        // The last path segment of the link is the bare code, and an -o that names a file writes
        // to exactly that path.
        Assert.Equal(0, (await Fling("", "download", url.Split('/')[^1], "-o", target)).Code);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(target));
    }

    [Fact]
    public async Task DownloadRefusesABadCodeAndReportsAnUnknownOne()
    {
        var (code, _, errors) = await Fling("", "download", "https://example.org/about");
        Assert.Equal(1, code);
        Assert.Contains("Invalid URL or shortcode.", errors);

        (code, _, errors) = await Fling("", "download", "Zz99Zz99");
        Assert.Equal(1, code);
        Assert.Contains("File not found or expired.", errors);
    }

    [Fact]
    public async Task NoOrAnUnknownCommandPrintsTheUsage()
    {
        // The three cases are no arguments, an unknown command, and download with no target.
        foreach (var args in new[] { Array.Empty<string>(), ["share", "x"], ["download"] })
        {
            var (code, _, errors) = await Fling("", args);
            Assert.Equal(1, code);
            Assert.StartsWith("Usage: fling", errors);
        }
    }

    /// <summary>
    /// Each byte is i * 7 truncated to a byte, which gives a repeating non-constant pattern, and
    /// size 0 gives an empty file.
    /// </summary>
    private string MakeFile(string name, int size)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
        return path;
    }

    private static async Task<(int Code, string Output, string Errors)> Fling(string input, params string[] args)
    {
        var (output, errors) = (new StringWriter(), new StringWriter());
        var (oldOut, oldError, oldIn) = (Console.Out, Console.Error, Console.In);
        Console.SetOut(output);
        Console.SetError(errors);
        Console.SetIn(new StringReader(input));
        // The finally block restores the original Console streams even if Main throws, so later
        // tests write to the real console again.
        try
        {
            return (await Program.Main(args), output.ToString(), errors.ToString());
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetError(oldError);
            Console.SetIn(oldIn);
        }
    }
}
