/*
 * Stand-in for the game (Verse): loads mod folders as the game does (About.xml, assemblies, Mod
 * classes, defs, Keyed strings, [DefOf] fields, [StaticConstructorOnStartup] classes), reads and
 * writes settings files, draws the settings window as text lines, and logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string Name;
        public string PackageId;
        public string RootDir;
    }

    public static class ModsConfig
    {
        internal static readonly HashSet<string> active = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static bool IsActive(string packageId) => active.Contains(packageId);
    }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }

        protected Mod(ModContentPack content) { Content = content; }

        public T GetSettings<T>() where T : ModSettings, new() => (T)(modSettings ??= LoadedModManager.ReadModSettings<T>(this));

        public void WriteSettings()
        {
            if (modSettings == null) return;
            var root = new XElement("SettingsBlock");
            Scribe_Values.Run(root, true, modSettings);
            Directory.CreateDirectory(LoadedModManager.ConfigFolder);
            // Fields are written directly under SettingsBlock. The game nests them in a
            // ModSettings element.
            root.Save(LoadedModManager.SettingsPath(this));
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }
        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData() { }
    }

    public static class Scribe_Values
    {
        private static XElement node;
        private static bool saving;

        internal static void Run(XElement root, bool save, ModSettings settings)
        {
            node = root;
            saving = save;
            settings.ExposeData();
            node = null;
        }

        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (node == null) return;
            // Every value is written, even one equal to its default. The game leaves such values
            // out unless forced.
            if (saving) node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            else value = node.Element(label) is XElement e ? (T)Convert.ChangeType(e.Value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();
        public static void Message(string text) => Add(text);
        public static void Error(string text) => Add("Error: " + text);
        private static void Add(string text) { Lines.Add(text); Console.WriteLine(text); }
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();
        public static string Translate(this string key, params object[] args) => string.Format(keyed.GetValueOrDefault(key, key), args);
        public static string ToStringPercent(this float f) => (f * 100f).ToString("F0", CultureInfo.InvariantCulture) + "%";
        public static bool NullOrEmpty<T>(this ICollection<T> list) => list == null || list.Count == 0;
    }

    /// <summary>
    /// The game's settings window as text: each frame prints one line per row, and Input holds a
    /// user's click (any value) or drag (the new value) on the Nth control in draw order.
    /// </summary>
    public class Listing_Standard
    {
        public static readonly List<string> Rows = new List<string>();
        public static readonly Dictionary<int, float> Input = new Dictionary<int, float>();
        private int control;

        public void Begin(Rect rect) { control = 0; }
        public void End() { Input.Clear(); }
        /// <summary>
        /// Adds no space here, while the game moves the next row down by gapHeight.
        /// </summary>
        public void Gap(float gapHeight = 12f) { }
        public void Label(string label) => Row(label);

        public float Slider(float value, float min, float max)
        {
            if (Input.TryGetValue(control++, out float v)) value = Math.Clamp(v, min, max);
            Row($"[slider {value.ToString("0.00", CultureInfo.InvariantCulture)}]");
            return value;
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (Input.ContainsKey(control++)) checkOn = !checkOn;
            Row($"[{(checkOn ? "x" : " ")}] {label}");
        }

        private static void Row(string text) { Rows.Add(text); Console.WriteLine("  " + text); }
    }

    public class Dialog_ModSettings
    {
        private readonly Mod mod;

        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        /// <summary>The mods that Mod Settings lists: those with a settings category.</summary>
        public static IEnumerable<Mod> Listed => LoadedModManager.RunningMods.Where(m => !string.IsNullOrEmpty(m.SettingsCategory()));

        public void DoWindowContents() => mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
        public void Close() => mod.WriteSettings();
    }

    public static class LoadedModManager
    {
        public static string ConfigFolder;
        public static readonly List<Mod> RunningMods = new List<Mod>();
        internal static readonly List<Def> defs = new List<Def>();
        private static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };
        private static readonly List<Action> crossRefs = new List<Action>();

        /// <summary>
        /// Named from the package id here. The game names the file from the mod's folder name.
        /// </summary>
        internal static string SettingsPath(Mod mod) => Path.Combine(ConfigFolder, $"Mod_{mod.Content.PackageId}_{mod.GetType().Name}.xml");

        public static T ReadModSettings<T>(Mod mod) where T : ModSettings, new()
        {
            var settings = new T();
            string path = SettingsPath(mod);
            if (File.Exists(path)) Scribe_Values.Run(XElement.Load(path), false, settings);
            return settings;
        }

        /// <summary>Loads the mod folders in load order, with settings files in configFolder.</summary>
        public static void LoadAll(string configFolder, params string[] modFolders)
        {
            ConfigFolder = configFolder;
            var packs = modFolders.Select(dir =>
            {
                var about = XElement.Load(Path.Combine(dir, "About", "About.xml"));
                var pack = new ModContentPack { Name = (string)about.Element("name"), PackageId = (string)about.Element("packageId"), RootDir = dir };
                ModsConfig.active.Add(pack.PackageId);
                return pack;
            }).ToList();

            var modAssemblies = new List<(ModContentPack pack, Assembly asm)>();
            foreach (var pack in packs)
                foreach (string file in Files(pack, "Assemblies", "*.dll"))
                {
                    Assembly asm;
                    try { asm = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                    catch (FileNotFoundException) { asm = Assembly.LoadFrom(file); }
                    modAssemblies.Add((pack, asm));
                    if (asm.GetReferencedAssemblies().Any(n => n.Name == typeof(Def).Assembly.GetName().Name)) assemblies.Add(asm);
                }
            foreach (var (pack, asm) in modAssemblies.Where(m => assemblies.Contains(m.asm)))
                foreach (Type t in asm.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                    RunningMods.Add((Mod)Activator.CreateInstance(t, pack));

            foreach (var pack in packs)
                foreach (string file in Files(pack, "Defs", "*.xml"))
                    foreach (XElement el in XElement.Load(file).Elements())
                    {
                        Type type = FindType(el.Name.LocalName);
                        if (type == null) Log.Error($"No def class {el.Name.LocalName} in {file}");
                        else defs.Add((Def)Parse(el, type));
                    }
            crossRefs.ForEach(resolve => resolve());

            foreach (var pack in packs)
                foreach (string file in Files(pack, Path.Combine("Languages", "English", "Keyed"), "*.xml"))
                    foreach (XElement el in XElement.Load(file).Elements())
                        Translator.keyed[el.Name.LocalName] = el.Value;

            var types = assemblies.SelectMany(a => a.GetTypes()).ToList();
            foreach (Type t in types.Where(t => t.IsDefined(typeof(DefOf))))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    f.SetValue(null, Named(f.FieldType, f.Name));
            foreach (Type t in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }

        private static IEnumerable<string> Files(ModContentPack pack, string folder, string pattern)
        {
            string dir = Path.Combine(pack.RootDir, folder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        private static Type FindType(string name) => assemblies.SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => t.FullName == name || (t.Name == name && t.Namespace is "Verse" or "RimWorld"));

        private static Def Named(Type type, string defName)
        {
            Def def = defs.Find(d => type.IsInstanceOfType(d) && d.defName == defName);
            if (def == null) Log.Error($"Could not resolve {type.Name} named {defName}");
            return def;
        }

        /// <summary>
        /// Reads an XML element into an object of the given type (or its Class attribute): child
        /// elements set fields of the same name, def references wait until all defs are loaded, and
        /// elements with no field are skipped.
        /// </summary>
        private static object Parse(XElement el, Type type)
        {
            if (el.Attribute("Class") is XAttribute cls) type = FindType(cls.Value);
            if (type == typeof(string)) return el.Value;
            if (type.IsEnum) return Enum.Parse(type, el.Value);
            if (type.IsPrimitive) return Convert.ChangeType(el.Value, type, CultureInfo.InvariantCulture);
            object obj = Activator.CreateInstance(type);
            if (obj is IList list)
            {
                Type item = type.GetGenericArguments()[0];
                foreach (XElement li in el.Elements())
                {
                    string text = li.Value;
                    if (typeof(Def).IsAssignableFrom(item))
                        crossRefs.Add(() => list.Add(Named(item, text)));
                    else if (item == typeof(ThingDefCountClass))
                    {
                        var count = new ThingDefCountClass();
                        list.Add(count);
                        // The element name is taken as the ThingDef's defName. Its text, which the
                        // game reads as the count, is ignored here.
                        crossRefs.Add(() => count.thingDef = (ThingDef)Named(typeof(ThingDef), li.Name.LocalName));
                    }
                    else list.Add(Parse(li, item));
                }
                return list;
            }
            foreach (XElement child in el.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName);
                string text = child.Value;
                if (field == null) continue;
                if (typeof(Def).IsAssignableFrom(field.FieldType)) crossRefs.Add(() => field.SetValue(obj, Named(field.FieldType, text)));
                else field.SetValue(obj, Parse(child, field.FieldType));
            }
            return obj;
        }
    }
}
