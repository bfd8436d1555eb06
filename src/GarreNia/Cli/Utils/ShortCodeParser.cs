using System.Text.RegularExpressions;

namespace GarreNia.Cli.Utils;

internal static partial class ShortCodeParser
{
    [GeneratedRegex("^[A-Za-z0-9]{4,16}$")]
    private static partial Regex ShortCode();

    /// <summary>
    /// Takes a bare short code, or a share link as the server hands it out
    /// (http or https, path /s/{code}), and gives the code; anything else gives null.
    /// </summary>
    public static string? Extract(string input)
    {
        var code = input.Trim();
        if (Uri.TryCreate(code, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https")
            code = uri.AbsolutePath.Trim('/').Split('/') is ["s", var linked] ? linked : "";

        return ShortCode().IsMatch(code) ? code : null;
    }
}
