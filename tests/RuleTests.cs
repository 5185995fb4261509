/*
 * Tests the footstep rules, with FootstepManager's private autoAssignedProfiles table read by
 * reflection. It checks when steps fire within a cell and how a changed rate applies, which pawns
 * and time speeds stay silent, and which profile each terrain gets at startup. It also checks the
 * order in which plant, snow, explicit and table choices win, the debug log lines, and how avatar
 * distance carries over.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using PerspectiveShift;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;
using Xunit;

namespace Footsteps.Tests
{
    public class RuleTests : GameTest
    {
        /// <summary>
        /// This is the live table keyed by TerrainDef, shared by every test. Any change made to it
        /// must be undone.
        /// </summary>
        private static readonly IDictionary Table = (IDictionary)typeof(FootstepManager).GetField("autoAssignedProfiles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void StepCountRestartsOnNewCellAndDropPlaysMissedStepsAndTakesNewRate()
        {
            var pawn = Spawn(NewMap("Soil", "Soil", "Soil"));
            var setPercent = typeof(Verse.AI.Pawn_PathFollower).GetMethod("TrySetMovePercent", BindingFlags.NonPublic | BindingFlags.Instance);
            pawn.pather.StartPath(new[] { new IntVec3(1, 0, 0), new IntVec3(2, 0, 0) });
            void Step(int x, float percent, int played)
            {
                // Sets nextCell directly so that the pather does not move. The reflective call
                // still goes through the patched method, so the postfix runs.
                pawn.pather.nextCell = new IntVec3(x, 0, 0);
                setPercent.Invoke(pawn.pather, new object[] { percent });
                Assert.Equal(played, Played.Count);
            }
            Step(1, 0.8f, 2);
            // A fall from 0.8 to 0.7995 is expected to play nothing.
            Step(1, 0.7995f, 2);
            Step(1, 0.2f, 2);
            // After the fall to 0.2, rising to 0.8 again in the same cell is expected to play two
            // more steps.
            Step(1, 0.8f, 4);
            // A new cell at 0.8 gives two steps again, bringing the total to 6.
            Step(2, 0.8f, 6);
            Settings.footstepRate = 4f;
            // With the rate raised to 4, going from 0.8 to 0.9 in cell 2 is expected to add two
            // steps.
            Step(2, 0.9f, 8);
        }

        [Fact]
        public void DisabledSpeedsAnimalsAndOtherFactionsPlayNothing()
        {
            var map = NewMap("Soil", "Soil");
            Settings.enableSpeed1 = false;
            Walk(Spawn(map), 1);
            Find.TickManager.CurTimeSpeed = TimeSpeed.Paused;
            Walk(Spawn(map), 1);
            Settings.enableSpeedMisc = false;
            Walk(Spawn(map), 1);
            Find.TickManager.CurTimeSpeed = TimeSpeed.Normal;
            Settings.enableSpeed1 = true;
            Settings.enableAnimals = false;
            Settings.limitToPlayerFaction = true;
            Walk(Spawn(map, animal: true), 1);
            Walk(Spawn(map, new Faction()), 1);
            // Only the paused walk plays, its two steps covered by enableSpeedMisc while that is
            // still on. Every other walk falls under a disabled speed, the animals switch or the
            // player-faction limit.
            Assert.Equal(2, Played.Count);
        }

        [Fact]
        public void StartupProfilesSkipExplicitAndMatchWaterStuffStoneAndMaterialsFirstFirst()
        {
            // Test_ExplicitWater is expected to get no table entry at startup.
            Assert.False(Table.Contains(Terrain("Test_ExplicitWater")));
            // Pairs in order: shallow water gets FS_Water, the wood floor Test_Wood, the metal
            // tile Test_Metal, rough granite FS_Stoney and Test_PlankFloor Test_Creaky.
            Assert.Equal(new[] { "FS_Water", "Test_Wood", "Test_Metal", "FS_Stoney", "Test_Creaky" },
                new[] { "WaterShallow", "WoodPlankFloor", "MetalTile", "Granite_Rough", "Test_PlankFloor" }.Select(t => ((Def)Table[Terrain(t)]).defName));
        }

        [Fact]
        public void SoundIsPlantThenSnowThenExplicitThenTableThenFallbackAtTheVolumeSet()
        {
            var map = NewMap("Soil", "Test_ExplicitWater", "WaterShallow", "Test_ExplicitWater", "Soil", "Test_Bare", "Test_PlankFloor");
            // A table entry is added so the test can show that it does not beat the explicit
            // choice: cell 1 still plays Test_Sound.
            Table[Terrain("Test_ExplicitWater")] = DefsOf.FS_Water;
            map.snowGrid.SetDepth(new IntVec3(2, 0, 0), 0.05f);
            map.snowGrid.SetDepth(new IntVec3(3, 0, 0), 0.06f);
            map.snowGrid.SetDepth(new IntVec3(4, 0, 0), 0.5f);
            GenSpawn.Spawn(new Plant(), new IntVec3(4, 0, 0), map);
            try { Walk(Spawn(map), 6); }
            finally { Table.Remove(Terrain("Test_ExplicitWater")); }
            // Even indices take the first of each cell's two steps. Cell 2 has snow at 0.05 and
            // keeps its water sound, while cell 3 has 0.06 and turns snowy over its explicit
            // sound. Cell 4 has both snow and a plant and plays bushes. Cell 5 falls back to
            // stone, and cell 6 uses its table entry.
            Assert.Equal(new[] { "Test_Sound", "FS_Water_Sound", "FS_Snowy_Sound", "FS_Bushes_Sound", "FS_Stoney_Sound", "Test_Creak" }, Played.Where((_, i) => i % 2 == 0));
            // 0.3 is the volume from the settings file.
            Assert.All(SoundStarter.Played, p => Assert.Equal(0.3f, p.Volume));
        }

        [Fact]
        public void DebugLogNamesSelectedPawnStepsAndFallback()
        {
            Settings.enableDebugLogging = true;
            var map = NewMap("Soil", "WaterShallow", "Test_Bare");
            Walk(Spawn(map), 2);
            // Nothing is logged for an unselected pawn, even with logging on.
            Assert.Empty(Log.Lines);
            Walk(Spawn(map, selected: true), 2);
            Assert.Equal("[Footsteps] Tester walked on WaterShallow: FS_Water -> FS_Water_Sound", Log.Lines[0]);
            // Test_Bare has no profile, so the last line is the error naming the fallback.
            Assert.Equal("Error: [Footsteps] No footstep profile assigned for terrain: Test_Bare - using FS_Stoney fallback", Log.Lines.Last());
        }

        [Fact]
        public void AvatarDistanceCarriesRemainderAndHoldsRateAtATenth()
        {
            var avatar = new Avatar(Spawn(NewMap("Soil")));
            avatar.ProcessMovement(new Vector3(0f, 0.8f, 0f));
            avatar.ProcessMovement(new Vector3(0f, 0.3f, 0f));
            Settings.footstepRate = 0f;
            avatar.ProcessMovement(new Vector3(0f, 9.5f, 0f));
            // Movement along y counts as distance. At rate 2 the first 0.8 gives one step and
            // carries 0.3, and the next 0.3 makes 0.6, a second step that carries 0.1. Rate 0 is
            // held at 0.1, one step every 10, and 0.1 + 9.5 = 9.6 is still short.
            Assert.Equal(2, Played.Count);
            avatar.ProcessMovement(new Vector3(0f, 0.5f, 0f));
            // Adding 0.5 takes the carried distance to 10.1, which passes the tenth-rate step.
            Assert.Equal(3, Played.Count);
        }
    }
}
