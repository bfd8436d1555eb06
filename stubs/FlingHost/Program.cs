// A short example that does the host's part for the Fling mod, as the game and MelonLoader would:
// it loads Fling.dll, finds the mod type through the assembly's MelonInfo attribute, creates it and
// calls OnInitializeMelon, then takes one command a line from standard input:
//   level                            raises the level-loaded hook
//   menu <Page/Panel/Element> [+|-]  presses a BoneMenu element: a bool flips, a float steps up or down
//   set mass <kg>                    the avatar's mass
//   set ground <metres|none>         how far below the feet the ground is (none at first)
//   set seat <1|0>                   whether the player sits in a seat
//   frame <seconds> <vx> <vy> <vz>   advances time, sets the body and chest velocity, calls OnUpdate
//                                    and prints time, ragdolled, health, seat state, chest velocity
//                                    and arm force
using System.Globalization;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using BoneLib.BoneMenu.Elements;
using MelonLoader;
using SLZ.Vehicle;
using UnityEngine;

var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Fling.dll"));
var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
    ?? throw new InvalidOperationException("Fling.dll has no MelonInfo attribute.");
var mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
Console.WriteLine($"Loaded {info.Name} {info.Version} by {info.Author}");
mod.OnInitializeMelon();

string? line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        Run(line.Trim());
    }
    catch (Exception e)
    {
        Console.WriteLine($"error: {e.Message}");
    }
}

void Run(string command)
{
    var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words)
    {
        case ["level"]:
            Hooking.OnLevelInitialized?.Invoke(new LevelInfo());
            Console.WriteLine("level loaded");
            break;
        case ["menu", ..]:
            var path = command["menu".Length..].Trim();
            var up = !path.EndsWith(" -");
            path = path.TrimEnd('+', '-').TrimEnd();
            var names = path.Split('/');
            MenuElement element = MenuManager.Categories.Last(c => c.Name == names[0]);
            foreach (var name in names[1..])
                element = ((MenuCategory)element).Elements.First(e => e.Name == name);
            Console.WriteLine($"{path} = {Press(element, up)}");
            break;
        case ["set", "mass", var kg]:
            Player.rigManager.avatar._massTotal = Number(kg);
            break;
        case ["set", "ground", var metres]:
            Physics.groundHeight = metres == "none" ? null : -Number(metres);
            break;
        case ["set", "seat", var seated]:
            Player.rigManager.activeSeat = seated == "1" ? new Seat() : null;
            break;
        case ["frame", var seconds, var vx, var vy, var vz]:
            Time.time += Number(seconds);
            Player.physicsRig.wholeBodyVelocity = Player.physicsRig.torso.rbChest.velocity = new Vector3(Number(vx), Number(vy), Number(vz));
            mod.OnUpdate();
            var rig = Player.physicsRig;
            Console.WriteLine(FormattableString.Invariant(
                $"t={Time.time:F2} ragdolled={rig.ragdolled} health={Player.rigManager.health.currentHealth:F1} seat={Player.rigManager.activeSeat?.seatState.ToString() ?? "none"} chest={rig.torso.rbChest.velocity} arm={rig.leftHand.physHand.forceMultiplier:F2}"));
            break;
        default:
            Console.WriteLine($"unknown command: {command}");
            break;
    }
}

static object Press(MenuElement element, bool up)
{
    if (element is BoolElement toggle)
    {
        toggle.Press();
        return toggle.Value;
    }

    var slider = (FloatElement)element;
    slider.Press(up);
    return slider.Value;
}

static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
