using GarreNia.Cli.Utils;

namespace GarreNia.Cli.Services;

internal static class ClipboardService
{
    /// <summary>
    /// Hands the text to the TextCopy package (on Linux it runs xsel on an X display). Without a
    /// clipboard a warning is shown and the command goes on.
    /// </summary>
    public static void Copy(string text)
    {
        try
        {
            TextCopy.ClipboardService.SetText(text);
        }
        catch (Exception e)
        {
            ConsoleOutput.Warning($"Could not copy to the clipboard: {e.Message}");
        }
    }
}
