using System.Diagnostics;

namespace Fling.Tests;

/// <summary>
/// Feeds scripts to the host example, which loads the mod by its MelonInfo registration and calls
/// it as the loader does. Each run is a fresh process in this test's working folder, so a second
/// run is the mod's next start. Each run turns the mod on, loads a level and waits out the
/// immunity that counts from time 0; the flings then come from the frames given.
/// </summary>
public sealed class FlingTests : IDisposable
{
    private static readonly string[] Start = ["menu Fling/Mod Toggle", "level", "frame 2 0 0 0"];
    private readonly string _folder = Directory.CreateTempSubdirectory("fling-mod").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void ASharpSpeedChangeRagdollsUntilTheManualTimeHasPassed()
    {
        var output = Run([.. Start, "menu Fling/Ragdoll/Dynamic Ragdoll Time", "frame 0.1 10 0 0", "frame 4.8 10 0 0", "frame 0.4 10 0 0"]);
        Assert.Equal("Loaded Fling 1.1.0 by Sample Modder", output[0]);

        var frames = Frames(output);
        Assert.Contains("ragdolled=True", frames[1]);
        Assert.Contains("arm=0.10", frames[1]);
        Assert.Contains("ragdolled=True", frames[2]);
        Assert.Contains("ragdolled=False", frames[3]);
        Assert.Contains("arm=1.00", frames[3]);
    }

    [Fact]
    public void TheDynamicRagdollTimeComesFromTheExcessSpeed()
    {
        // (3.5 - 3) x 4 = 2 s.
        var frames = Frames(Run([.. Start, "frame 0.1 3.5 0 0", "frame 1.8 3.5 0 0", "frame 0.4 3.5 0 0"]));

        Assert.Contains("ragdolled=True", frames[1]);
        Assert.Contains("ragdolled=True", frames[2]);
        Assert.Contains("ragdolled=False", frames[3]);
    }

    [Fact]
    public void DamageIsTheScaledSpeedChangeMinusTheThreshold()
    {
        // 9 x 5 - 20 = 25.
        var frames = Frames(Run([.. Start, "menu Fling/Damage/Damage Toggle", "frame 0.1 9 0 0"]));

        Assert.Contains("health=75.0", frames[1]);
    }

    [Fact]
    public void AirborneOnlyStaysQuietOnTheGround()
    {
        // The ground counts within a third of the avatar's 1.8 m height.
        var frames = Frames(Run([.. Start, "menu Fling/Trigger/Airborne Only", "set ground 0.5", "frame 0.1 10 0 0", "set ground 5", "frame 0.1 0 0 0"]));

        Assert.Contains("ragdolled=False", frames[1]);
        Assert.Contains("ragdolled=True", frames[2]);
    }

    [Fact]
    public void AVehicleFlingOccupiesTheSeatAndCarriesItsVelocityLater()
    {
        // The speed is reached while still immune from time 0, then drops to 0 in the seat.
        var frames = Frames(Run(["menu Fling/Mod Toggle", "menu Fling/Vehicle/Vehicle Toggle", "menu Fling/Vehicle/Carry Forces",
            "set seat 1", "level", "frame 1.5 9 0 0", "frame 1 9 0 0", "frame 0.1 0 0 0", "frame 0.3 0 0 0", "frame 0.4 0 0 0"]));

        Assert.Contains("seat=NONE", frames[1]);
        Assert.Contains("ragdolled=True", frames[2]);
        Assert.Contains("seat=OCCUPIED", frames[2]);
        Assert.Contains("chest=(0.00, 0.00, 0.00)", frames[3]);
        Assert.Contains("chest=(3.00, 0.00, 0.00)", frames[4]);

        // With the same saved settings, on foot the chest keeps its own velocity through the
        // follow-up window.
        var onFoot = Frames(Run(["level", "frame 2 0 0 0", "frame 0.1 10 0 0", "frame 0.5 10 0 0"]));
        Assert.Contains("chest=(10.00, 0.00, 0.00)", onFoot[2]);
    }

    [Fact]
    public void AMenuPressIsSavedAndReadBackOnTheNextStart()
    {
        var output = Run(["menu Fling/Mod Toggle", "menu Fling/Trigger/Speed Threshold +"]);
        Assert.Contains("Fling/Trigger/Speed Threshold = 4", output);
        Assert.Contains("Speed Threshold = 4", File.ReadAllLines(Path.Combine(_folder, "UserData", "Fling.cfg")));

        // Still on, and a change of 3.5 is now under the threshold.
        var frames = Frames(Run(["level", "frame 2 0 0 0", "frame 0.1 3.5 0 0", "frame 0.1 8 0 0"]));
        Assert.Contains("ragdolled=False", frames[1]);
        Assert.Contains("ragdolled=True", frames[2]);
    }

    [Fact]
    public void TheAvatarMassScalesTheThreshold()
    {
        // 3 x 163 / 81.48 is about 6.
        var frames = Frames(Run([.. Start, "menu Fling/Trigger/Mass Effects Fling", "set mass 163", "frame 0.1 5 0 0", "frame 0.1 12 0 0"]));

        Assert.Contains("ragdolled=False", frames[1]);
        Assert.Contains("ragdolled=True", frames[2]);
    }

    [Fact]
    public void TheImmunityTimeCountsFromTheUnragdoll()
    {
        var frames = Frames(Run([.. Start, "menu Fling/Ragdoll/Dynamic Ragdoll Time",
            "frame 0.1 10 0 0", "frame 5.1 10 0 0", "frame 1 0 0 0", "frame 1.5 10 0 0"]));

        Assert.Contains("ragdolled=False", frames[2]);
        Assert.Contains("ragdolled=False", frames[3]);
        Assert.Contains("ragdolled=True", frames[4]);
    }

    [Fact]
    public void NothingHappensWhileTheModIsOffOrBeforeALevelLoads()
    {
        var off = Frames(Run(["level", "frame 2 0 0 0", "frame 0.1 10 0 0"]));
        var noLevel = Frames(Run(["menu Fling/Mod Toggle", "frame 2 0 0 0", "frame 0.1 10 0 0"]));

        Assert.Contains("ragdolled=False", off[1]);
        Assert.Contains("ragdolled=False", noLevel[1]);
    }

    private static string[] Frames(string[] output) => output.Where(line => line.StartsWith("t=")).ToArray();

    private string[] Run(string[] script)
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "FlingHost.dll")])
        {
            WorkingDirectory = _folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var host = Process.Start(start)!;
        host.StandardInput.Write(string.Join('\n', script));
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
