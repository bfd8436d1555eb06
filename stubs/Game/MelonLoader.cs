// A plain stand-in for the parts of MelonLoader that the Fling mod calls; the loader cannot be had
// here. Preferences are kept as "name = value" lines in UserData/<category>.cfg under the working
// folder, so a saved value is read back on the next start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    /// <summary>Registers the mod type of an assembly, with its name, version and author.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier) => new MelonPreferences_Category(identifier);
    }

    public sealed class MelonPreferences_Category
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<MelonPreferences_Entry> _entries = new List<MelonPreferences_Entry>();

        internal MelonPreferences_Category(string identifier)
        {
            _path = Path.Combine("UserData", identifier + ".cfg");
            if (!File.Exists(_path)) return;
            foreach (var line in File.ReadAllLines(_path))
            {
                var parts = line.Split(" = ", 2);
                if (parts.Length == 2) _saved[parts[0]] = parts[1];
            }
        }

        /// <summary>Gives the saved value of that name, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value)
        {
            var value = _saved.TryGetValue(identifier, out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : default_value;
            var entry = new MelonPreferences_Entry<T>(identifier, value);
            _entries.Add(entry);
            return entry;
        }

        public void SaveToFile()
        {
            Directory.CreateDirectory("UserData");
            File.WriteAllLines(_path, _entries.Select(e => $"{e.Identifier} = {e}"));
        }
    }

    public abstract class MelonPreferences_Entry
    {
        protected MelonPreferences_Entry(string identifier) => Identifier = identifier;

        public string Identifier { get; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(string identifier, T value) : base(identifier) => Value = value;

        public T Value { get; set; }

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}
