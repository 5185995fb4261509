using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Verse.Sound;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Footsteps.Tests
{
    /// <summary>
    /// Loads the stand-in Core, the mod, the add-on stand-in and the test data once, as the game
    /// does, with a settings file holding only a volume of 0.3; each test starts from the settings
    /// as loaded.
    /// </summary>
    public abstract class GameTest
    {
        /// <summary>
        /// Goes four folders up from the build output to the folder that holds the mod, stubs and
        /// tests.
        /// </summary>
        protected static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        /// <summary>
        /// Snapshot of the settings as they were right after loading. It is copied back into
        /// FootstepsMod.settings before each test.
        /// </summary>
        private static readonly FootstepsSettings loaded = new FootstepsSettings();

        static GameTest()
        {
            string config = Directory.CreateTempSubdirectory("footsteps").FullName;
            // The file name follows SettingsPath, Mod_{PackageId}_{class name}.xml, so the mod
            // reads this file when it loads. The file sets only volume, so every other setting
            // keeps what the mod's ExposeData gives when no element is found.
            File.WriteAllText(Path.Combine(config, "Mod_footstepsmod.footsteps_FootstepsMod.xml"), "<SettingsBlock><volume>0.3</volume></SettingsBlock>");
            // Core comes first, as in the game. The add-on and tests/TestMod go through the same
            // LoadAll call, so their assemblies, defs and package ids are all in place before any
            // [StaticConstructorOnStartup] class runs.
            LoadedModManager.LoadAll(config, Path.Combine(Root, "stubs/RimWorld/Core"), Root,
                Path.Combine(Root, "stubs/PerspectiveShift"), Path.Combine(Root, "tests/TestMod"));
            // Taken after LoadAll, so the snapshot already holds the 0.3 volume read from the
            // file.
            Copy(FootstepsMod.settings, loaded);
        }

        protected GameTest()
        {
            // Copies field by field, so FootstepsMod.settings stays the same object the mod holds.
            // Only its values go back to the loaded state.
            Copy(loaded, FootstepsMod.settings);
            SoundStarter.Played.Clear();
            Log.Lines.Clear();
            Listing_Standard.Rows.Clear();
            Find.Selector.ClearSelection();
            Find.TickManager.CurTimeSpeed = TimeSpeed.Normal;
        }

        protected static FootstepsSettings Settings => FootstepsMod.settings;
        protected static List<string> Played => SoundStarter.Played.Select(p => p.Def.defName).ToList();

        private static void Copy(FootstepsSettings from, FootstepsSettings to)
        {
            // Walks every public field. A value a test changed in any of them is overwritten.
            foreach (var field in typeof(FootstepsSettings).GetFields()) field.SetValue(to, field.GetValue(from));
        }

        protected static TerrainDef Terrain(string name) => DefDatabase<TerrainDef>.GetNamedSilentFail(name);

        /// <summary>A map whose cell (i, 0, 0) has the i-th terrain.</summary>
        protected static Map NewMap(params string[] terrains)
        {
            var map = new Map();
            for (int i = 0; i < terrains.Length; i++)
                map.terrainGrid.SetTerrain(new IntVec3(i, 0, 0), Terrain(terrains[i]));
            return map;
        }

        protected static Pawn Spawn(Map map, Faction faction = null, bool animal = false, bool selected = false)
        {
            // Every pawn starts at the origin cell. A null faction becomes the player faction.
            var pawn = GenSpawn.Spawn(new Pawn { Faction = faction ?? Faction.OfPlayer, LabelShort = "Tester" }, new IntVec3(0, 0, 0), map);
            pawn.RaceProps.Animal = animal;
            if (selected) Find.Selector.Select(pawn);
            return pawn;
        }

        protected static void Walk(Pawn pawn, int cells)
        {
            // The path starts one cell past the pawn's current x, so a second Walk carries on
            // along the row. For example, a pawn at x 0 with cells 2 gets the path (1,0,0),
            // (2,0,0).
            pawn.pather.StartPath(Enumerable.Range(pawn.Position.x + 1, cells).Select(x => new IntVec3(x, 0, 0)));
            while (pawn.pather.MovingNow) pawn.Tick();
        }
    }
}
