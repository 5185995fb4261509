/*
 * Does the game's part through the game stand-in: loads Core and the mod's folder (and the
 * PerspectiveShift stand-in with --perspective-shift), lists Mod Settings and opens the mod's
 * window, walks a colonist over one cell per terrain given, moves the avatar, and closes the
 * window, which writes the settings file under ./Config.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
string config = Path.Combine(Directory.GetCurrentDirectory(), "Config");
bool addOn = args.Contains("--perspective-shift");
var folders = new[] { Path.Combine(root, "stubs/RimWorld/Core"), root }.ToList();
if (addOn) folders.Add(Path.Combine(root, "stubs/PerspectiveShift"));
LoadedModManager.LoadAll(config, folders.ToArray());

Console.WriteLine("Mod Settings: " + string.Join(", ", Dialog_ModSettings.Listed.Select(m => m.SettingsCategory())));
var window = new Dialog_ModSettings(Dialog_ModSettings.Listed.First(m => m.Content.RootDir == root));
window.DoWindowContents();

var names = args.Where(a => !a.StartsWith("--")).ToList();
if (names.Count == 0) names.AddRange(new[] { "Soil", "WaterShallow", "Granite_Rough", "MetalTile" });
foreach (var name in names.Where(n => DefDatabase<TerrainDef>.GetNamedSilentFail(n) == null)) Console.WriteLine($"Unknown terrain {name}, skipped");
var row = names.Select(DefDatabase<TerrainDef>.GetNamedSilentFail).Where(t => t != null).ToList();
var map = new Map();
for (int x = 0; x <= row.Count && row.Count > 0; x++) map.terrainGrid.SetTerrain(new IntVec3(x, 0, 0), row[Math.Max(0, x - 1)]);

var pawn = GenSpawn.Spawn(new Pawn { Faction = Faction.OfPlayer, LabelShort = "Colonist" }, new IntVec3(0, 0, 0), map);
Console.WriteLine("Colonist walks over " + string.Join(", ", row.Select(t => t.defName)));
pawn.pather.StartPath(Enumerable.Range(1, row.Count).Select(x => new IntVec3(x, 0, 0)));
while (pawn.pather.MovingNow) pawn.Tick();

if (addOn)
{
    Type avatarType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("PerspectiveShift.Avatar")).First(t => t != null);
    object avatar = Activator.CreateInstance(avatarType, GenSpawn.Spawn(new Pawn { Faction = Faction.OfPlayer }, new IntVec3(0, 0, 0), map));
    Console.WriteLine("Avatar moves 2 cells");
    for (int i = 0; i < 10; i++) avatarType.GetMethod("ProcessMovement").Invoke(avatar, new object[] { new Vector3(0.2f, 0f, 0f) });
}

window.Close();
Console.WriteLine("Settings written to " + string.Join(", ", Directory.GetFiles(config)));
