using System.Security.Cryptography;

namespace GarreNia.Cli.Utils;

internal static class FileHasher
{
    /// <summary>The file's SHA-256 as lower-case hex.</summary>
    public static async Task<string> ComputeSha256Async(string path)
    {
        await using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream));
    }
}
