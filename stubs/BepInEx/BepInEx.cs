// Stand-in for the BepInEx mod loader's plug-in side: the plug-in attribute and
// base class, the console log and the settings file in the loader's plain form,
// BepInEx/config/<plug-in guid>.cfg under the working directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public readonly string Name;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected readonly ManualLogSource Logger;
        public readonly ConfigFile Config;

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;

        public ManualLogSource(string source)
        {
            this.source = source;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + source + "] " + data);
        }

        public void LogWarning(object data)
        {
            Console.WriteLine("[Warning:" + source + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        readonly List<string[]> bound = new List<string[]>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (equals > 0 && !text.StartsWith("#"))
                {
                    saved[section + "." + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        // The value a user wrote in the file wins over the default; the file is then
        // written anew with every setting bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            string text;
            if (saved.TryGetValue(section + "." + key, out text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            bound.Add(new[] { section, "## " + description, key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture) });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            List<string> lines = new List<string>();
            foreach (IGrouping<string, string[]> group in bound.GroupBy(setting => setting[0]))
            {
                lines.Add("[" + group.Key + "]");
                foreach (string[] setting in group)
                {
                    lines.AddRange(new[] { "", setting[1], setting[2] });
                }
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
            return entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value;
    }
}
