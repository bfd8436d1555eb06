/*
 * Constants that Main.cs passes into MelonLoader's MelonInfo attribute.
 */
namespace Fling
{
    public static class BuildInfo
    {
        public const string Name = "Fling";
        public const string Author = "Sample Modder";
        public const string Version = "1.1.0";
    }
}
