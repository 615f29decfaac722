// Stand-in for the MelonLoader mod loader: a plain replacement with only the members GBGravity
// calls, plus what the host needs to start a mod. The logger prints to standard output, and the
// preferences are read, like the real loader's, from UserData/MelonPreferences.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace MelonLoader
{
    // Names the mod type of an assembly; the loader starts only a mod named here.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; }

        protected MelonMod()
        {
            LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>().Name);
        }

        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string name;

            public Instance(string name) { this.name = name; }

            public void Msg(string text) { Console.WriteLine("[" + name + "] " + text); }
            public void Warning(string text) { Console.WriteLine("[" + name + "] " + text); }
        }
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier)
        {
            return new MelonPreferences_Category(identifier);
        }
    }

    // A TOML table of the user's settings: `Name = value` lines under [identifier].
    public class MelonPreferences_Category
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public MelonPreferences_Category(string identifier)
        {
            string path = Path.Combine("UserData", "MelonPreferences.cfg");
            if (!File.Exists(path)) return;
            string table = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) table = line.Trim('[', ']').Trim();
                else if (table == identifier && eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T> { Value = default_value };
            string text;
            // Strings stand in double quotes; a value that doesn't convert keeps the default.
            if (values.TryGetValue(identifier, out text))
                try { entry.Value = (T)Convert.ChangeType(text.Trim('"'), typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            return entry;
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
