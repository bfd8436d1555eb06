/*
 * Table-driven checks of three static helpers: share-code extraction, human-readable byte sizes
 * and API-key masking.
 */
using GarreNia.Cli.Utils;

namespace GarreNia.Cli.Tests;

public class RuleTests
{
    /// <summary>
    /// A bare code, even with spaces around it, or an http(s) link whose path is /s/code with an
    /// optional trailing slash yields the code, and anything else yields null.
    /// </summary>
    [Theory]
    [InlineData("Ab3dE5gH", "Ab3dE5gH")]
    [InlineData("  Ab3dE5gH ", "Ab3dE5gH")]
    [InlineData("https://app.sharehost.example/s/Ab3dE5gH", "Ab3dE5gH")]
    [InlineData("http://127.0.0.1:5000/s/Ab3dE5gH/", "Ab3dE5gH")]
    [InlineData("https://app.sharehost.example/x/Ab3dE5gH", null)]
    [InlineData("https://app.sharehost.example/s/Ab3dE5gH/extra", null)]
    [InlineData("ftp://app.sharehost.example/s/Ab3dE5gH", null)]
    [InlineData("../../etc/passwd", null)]
    [InlineData("abc", null)]
    [InlineData("", null)]
    public void ShortCodeParserTakesOnlyACodeOrAShareLink(string input, string? expected) =>
        Assert.Equal(expected, ShortCodeParser.Extract(input));

    /// <summary>
    /// Sizes divide by 1024 and keep one decimal, so 1,500,000 / 1,048,576 ≈ 1.43 shows as 1.4 MB.
    /// </summary>
    [Theory]
    [InlineData(0, "0 B")]
    [InlineData(1023, "1023 B")]
    [InlineData(1536, "1.5 KB")]
    [InlineData(1_500_000, "1.4 MB")]
    [InlineData(20_000_000_000, "18.6 GB")]
    public void FormatSizeUsesTheLargestWholeUnit(long bytes, string expected) =>
        Assert.Equal(expected, ProgressBar.FormatSize(bytes));

    /// <summary>
    /// A short key is masked in full with one asterisk per character, and null shows (not set).
    /// </summary>
    [Theory]
    [InlineData(null, "(not set)")]
    [InlineData("short", "*****")]
    [InlineData("sk-1234567890abcd", "sk-1...abcd")]
    public void MaskApiKeyHidesTheMiddle(string? key, string expected) =>
        Assert.Equal(expected, ConfigStore.MaskApiKey(key));
}
