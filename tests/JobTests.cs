/*
 * Tests the mod as the game would run it. Loading applies the Harmony postfix on the path
 * follower's TrySetMovePercent, reads the settings file and fills DefsOf. The settings window
 * shows English labels, applies a click and writes a file that reads back. Walking pawns and the
 * PerspectiveShift avatar play footsteps at the expected cells and in the expected counts.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using PerspectiveShift;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using Xunit;

namespace Footsteps.Tests
{
    public class JobTests : GameTest
    {
        [Fact]
        public void LoadingTheModReadsSettingsPatchesAndFillsDefs()
        {
            // The stub path follower calls TrySetMovePercent once per tick, so a postfix there
            // sees each change of move percentage.
            var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(Pawn_PathFollower), "TrySetMovePercent"));
            Assert.Contains(patches.Postfixes, p => p.owner == "FootstepsMod" && p.PatchMethod.DeclaringType == typeof(PawnPathFollower_TrySetMovePercent_Patch));
            // Volume comes from the settings file. The other values are not in the file, so they
            // are the settings' own defaults.
            Assert.Equal(0.3f, Settings.volume);
            Assert.Equal(2f, Settings.footstepRate);
            Assert.True(Settings.enableSpeed1 && Settings.enableAnimals && !Settings.limitToPlayerFaction && !Settings.enableDebugLogging);
            // Every static field of DefsOf must have been filled from the loaded defs.
            Assert.All(typeof(DefsOf).GetFields(), f => Assert.NotNull(f.GetValue(null)));
        }

        [Fact]
        public void WindowShowsEnglishRowsAndItsChangeSurvivesCloseAndReload()
        {
            var mod = Assert.Single(Dialog_ModSettings.Listed.OfType<FootstepsMod>());
            Assert.Equal("Footsteps", mod.SettingsCategory());
            var window = new Dialog_ModSettings(mod);
            // Only sliders and checkboxes take a control index; labels do not. Index 5 is
            // therefore the sixth such control drawn, and the test depends on the window's draw
            // order to hit the animals checkbox.
            Listing_Standard.Input[5] = 1f; // click the animals checkbox
            window.DoWindowContents();
            Assert.False(Settings.enableAnimals);
            // 30% is the 0.3 volume passed through ToStringPercent.
            Assert.Contains("Footstep volume: 30%", Listing_Standard.Rows);
            Assert.Contains("Footsteps per cell: 2.0", Listing_Standard.Rows);
            Assert.Contains("[ ] Footsteps for animals", Listing_Standard.Rows);
            Assert.Contains("[ ] Only the player character makes footsteps", Listing_Standard.Rows);
            // A row showing a raw key would mean Translate found no Keyed string for it and
            // returned the key itself.
            Assert.DoesNotContain(Listing_Standard.Rows, r => r.Contains("FS_"));
            window.Close();
            // Reads back the file written by Close into a fresh settings object. This shows the
            // change was saved, not only held in memory.
            Assert.False(LoadedModManager.ReadModSettings<FootstepsSettings>(mod).enableAnimals);
        }

        [Fact]
        public void ColonistWalkingTwoSoilCellsPlaysTwoStepsAtEachCell()
        {
            var pawn = Spawn(NewMap("Soil", "Soil", "Soil"));
            Walk(pawn, 2);
            // At footstepRate 2, each cell gives two steps, both played at the cell being entered,
            // so the cells come out as 1, 1, 2, 2.
            Assert.Equal(new[] { 1, 1, 2, 2 }, SoundStarter.Played.Select(p => p.Cell.x));
        }

        [Fact]
        public void WaterSnowPlantAndStonePlayFourDifferentSounds()
        {
            var map = NewMap("Soil", "WaterShallow", "Soil", "Soil", "Granite_Rough");
            map.snowGrid.SetDepth(new IntVec3(2, 0, 0), 0.5f);
            GenSpawn.Spawn(new RimWorld.Plant(), new IntVec3(3, 0, 0), map);
            Walk(Spawn(map), 4);
            // Cell 1 is water, cell 2 is soil under 0.5 snow, cell 3 is soil with a plant and cell
            // 4 is rough granite. Distinct keeps the order in which each sound was first heard.
            Assert.Equal(new[] { "FS_Water_Sound", "FS_Snowy_Sound", "FS_Bushes_Sound", "FS_Stoney_Sound" }, Played.Distinct());
        }

        [Fact]
        public void AvatarMovementPlaysAStepEachHalfCellAtItsCell()
        {
            var pawn = Spawn(NewMap("Soil", "Soil"));
            var avatar = new Avatar(pawn);
            avatar.ProcessMovement(new Vector3(0.3f, 0f, 0f));
            avatar.ProcessMovement(new Vector3(0.3f, 0f, 0f));
            // The avatar's physics x starts at 0.5 and is 1.1 after two moves of 0.3, so it is on
            // cell 1. Moving 0.6 passes one step at rate 2 (one every 0.5). The third move brings
            // the carried 0.1 up to 0.4, still short of another step.
            Assert.Equal(new IntVec3(1, 0, 0), Assert.Single(SoundStarter.Played).Cell);
            avatar.ProcessMovement(new Vector3(0.3f, 0f, 0f));
            Assert.Single(SoundStarter.Played);
        }

        [Fact]
        public void PlayerCharacterLimitSilencesOtherPawnsButNotTheAvatar()
        {
            Settings.limitToPlayerCharacter = true;
            var map = NewMap("Soil", "Soil", "Soil");
            var avatar = new Avatar(Spawn(map));
            Walk(Spawn(map), 1);
            Assert.Empty(Played);
            // Walking the avatar's pawn along a path still counts as the player character, and one
            // cell plays the usual two steps.
            Walk(avatar.pawn, 1);
            Assert.Equal(2, Played.Count);
        }
    }
}
