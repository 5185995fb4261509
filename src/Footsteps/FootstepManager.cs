/*
 * Decides when a pawn takes a step and which sound that step makes. Path-following movement
 * arrives through TryPlayFootstep, which counts steps from the move percentage within the cell
 * being entered. Avatar movement arrives through ProcessWASD, which counts steps from the distance
 * walked. Both keep per-pawn progress in one shared weak table and both end in PlayFootstepAt.
 * That method picks a profile from an explicit terrain extension, the table built at startup, snow
 * or plants, then plays it at the configured volume.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using HarmonyLib;
using System;

namespace Footsteps
{
    [StaticConstructorOnStartup]
    public static class FootstepManager
    {
        /// <summary>
        /// Runs once at startup after defs are loaded, so the def database and DefsOf fields are
        /// filled before profiles are assigned.
        /// </summary>
        static FootstepManager()
        {
            // Check for PerspectiveShift mod
            if (ModsConfig.IsActive("exampleuser.PerspectiveShift"))
            {
                MethodInfo isAvatarMethod = AccessTools.Method("PerspectiveShift.State:IsAvatar");
                if (isAvatarMethod != null)
                {
                    perspectiveShiftCheck = (Func<Pawn, bool>)Delegate.CreateDelegate(typeof(Func<Pawn, bool>), isAvatarMethod);
                }

                if (perspectiveShiftCheck == null)
                {
                    Log.Error("Failed to fetch PerspectiveShift.State:IsAvatar method");
                }
            }
            AutoAssignProfiles();
        }

        /// <summary>
        /// Builds a terrain-to-profile table for terrain that has no FootstepExtension. Profiles
        /// are tried in def database order and the first match wins. A water terrain therefore
        /// reaches FS_Water only if no earlier profile already matched it by stuff or material.
        /// Example: a floor whose cost list holds a Stony stuff takes the first profile that lists
        /// Stony.
        /// </summary>
        private static void AutoAssignProfiles()
        {
            List<FootstepProfileDef> allProfiles = DefDatabase<FootstepProfileDef>.AllDefsListForReading;
            foreach (TerrainDef terrainDef in DefDatabase<TerrainDef>.AllDefsListForReading)
            {
                if (terrainDef.HasModExtension<FootstepExtension>())
                {
                    continue; // Skip if already has explicit definition
                }
                foreach (FootstepProfileDef profileDef in allProfiles)
                {
                    // Check for water terrain specifically
                    if (terrainDef.IsWater && profileDef == DefsOf.FS_Water)
                    {
                        autoAssignedProfiles[terrainDef] = profileDef;
                        break;
                    }

                    List<StuffCategoryDef> profileCats = profileDef.stuffCategories;
                    if (!profileCats.NullOrEmpty())
                    {
                        // Match TERRAIN MADE FROM STUFF CATEGORIES
                        if (terrainDef.MadeFromStuff && !terrainDef.stuffCategories.NullOrEmpty() &&
                            terrainDef.stuffCategories.Any(sc => profileCats.Contains(sc)))
                        {
                            autoAssignedProfiles[terrainDef] = profileDef;
                            break;
                        }
                        // Match STUFF CATEGORIES IN TERRAIN COST LIST
                        if (!terrainDef.costList.NullOrEmpty() && terrainDef.costList.Any(cl =>
                            cl.thingDef.stuffProps != null &&
                            !cl.thingDef.stuffProps.categories.NullOrEmpty() &&
                            cl.thingDef.stuffProps.categories.Any(c => c != null && profileCats.Contains(c))))
                        {
                            autoAssignedProfiles[terrainDef] = profileDef;
                            break;
                        }
                        // Tends to be stony stone:
                        if (TerrainDef.TerrainCategoryType.StoneTerrain.Equals(terrainDef.categoryType) &&
                             profileCats.Contains(StuffCategoryDefOf.Stony))
                        {
                            autoAssignedProfiles[terrainDef] = profileDef;
                            break;
                        }
                    }

                    // Materials match on the exact ThingDef in the cost list, and this check also
                    // runs for profiles that have no stuff categories.
                    List<ThingDef> profileMats = profileDef.materials;
                    if (!profileMats.NullOrEmpty() && !terrainDef.costList.NullOrEmpty() &&
                        terrainDef.costList.Any(cl => profileMats.Contains(cl.thingDef)))
                    {
                        autoAssignedProfiles[terrainDef] = profileDef;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Steps are counted per cell. With rate 2 the index is floor(p*2 + 0.5), so p 0.3 gives 1
        /// and p 0.8 gives 2, placing steps at a quarter and three quarters of each cell.
        /// </summary>
        public static void TryPlayFootstep(Pawn_PathFollower pather)
        {
            Pawn pawn = pather.pawn;
            if (!pawn.Spawned || pawn.Map == null)
                return;

            FootstepsSettings settings = FootstepsMod.settings;
            if (!IsSpeedEnabled(settings)) return;

            if (!settings.enableAnimals && pawn.RaceProps.Animal)
                return;

            if (settings.limitToPlayerFaction && pawn.Faction != Faction.OfPlayer)
                return;

            if (
                perspectiveShiftCheck != null &&
                settings.limitToPlayerCharacter && !perspectiveShiftCheck(pawn)
                )
            {
                return;
            }

            // The sound uses the cell being entered, and a new cell restarts the count.
            IntVec3 nextCell = pather.nextCell;

            PawnState state = states.GetValue(pawn, _ => new PawnState());

            float movePercent = pather.MovePercentage;

            if (nextCell != state.lastNextCell)
            {
                state.lastFootstepIndex = 0;
                state.lastMovePercent = 0f;
                state.lastNextCell = nextCell;
            }

            // A drop of more than the epsilon means progress restarted toward the same cell; float
            // jitter smaller than that does not reset the count.
            if (movePercent < state.lastMovePercent - MovePercentEpsilon)
            {
                state.lastFootstepIndex = 0;
            }

            float footstepRate = settings.footstepRate;
            int currentFootstepIndex = Mathf.FloorToInt(movePercent * footstepRate + StepTriggerOffset);

            if (currentFootstepIndex <= state.lastFootstepIndex)
            {
                state.lastMovePercent = movePercent;
                return;
            }

            // A large jump in progress between calls plays each missed step, all at the same cell.
            for (int i = state.lastFootstepIndex + 1; i <= currentFootstepIndex; i++)
            {
                PlayFootstepAt(pawn, nextCell);
            }
            state.lastFootstepIndex = currentFootstepIndex;
            state.lastMovePercent = movePercent;
        }



        /// <summary>
        /// Accumulates the distance walked. With rate 2 the threshold is 0.5, so moves of 0.3 and
        /// 0.3 reach 0.6, play one step and leave 0.1. At most one step plays per call, at the
        /// pawn's current cell.
        /// </summary>
        public static void ProcessWASD(Pawn pawn, Vector3 oldPos, Vector3 newPos)
        {
            FootstepsSettings settings = FootstepsMod.settings;
            if (!IsSpeedEnabled(settings) || (settings.limitToPlayerFaction && pawn.Faction != Faction.OfPlayer))
            {
                return;
            }

            if (
                perspectiveShiftCheck != null &&
                settings.limitToPlayerCharacter && !perspectiveShiftCheck(pawn)
                )
            {
                return;
            }

            PawnState state = states.GetValue(pawn, _ => new PawnState());

            Vector3 movement = newPos - oldPos;
            state.wasdDistance += movement.magnitude;

            // The 0.1 floor keeps the threshold finite, at most 10, if a saved rate is zero or
            // negative.
            float footstepRate = Mathf.Max(settings.footstepRate, 0.1f);
            float threshold = 1.0f / footstepRate;

            if (state.wasdDistance >= threshold)
            {
                state.wasdDistance %= threshold;
                PlayFootstepAt(pawn, pawn.Position);
            }
        }

        /// <summary>
        /// Weak keys let each state entry disappear when its pawn is collected, so no cleanup is
        /// needed.
        /// </summary>
        private static readonly ConditionalWeakTable<Pawn, PawnState> states = new ConditionalWeakTable<Pawn, PawnState>();

        private static readonly Dictionary<TerrainDef, FootstepProfileDef> autoAssignedProfiles = new Dictionary<TerrainDef, FootstepProfileDef>();
        private static readonly Func<Pawn, bool> perspectiveShiftCheck;

        private const float SnowDepthThreshold = 0.05f;
        private const float MovePercentEpsilon = 0.001f;
        private const float StepTriggerOffset = 0.5f;

        /// <summary>
        /// Later checks override earlier ones in this order: explicit extension, then auto-assigned
        /// profile, then snow deeper than 0.05, then any plant in the cell. FS_Stoney is used only
        /// if nothing matched. Snow and plants override even explicit profiles.
        /// </summary>
        private static void PlayFootstepAt(Pawn pawn, IntVec3 cell)
        {
            Map map = pawn.Map;
            TerrainDef terrain = map.terrainGrid.TerrainAt(cell);

            FootstepProfileDef profile = terrain.GetModExtension<FootstepExtension>()?.footstepProfile;
            if (profile == null)
            {
                profile = autoAssignedProfiles.TryGetValue(terrain, out FootstepProfileDef assigned) ? assigned : null;
            }

            if (map.snowGrid.GetDepth(cell) > SnowDepthThreshold)
            {
                profile = DefsOf.FS_Snowy;
            }

            if (map.thingGrid.ThingsAt(cell).Any(t => t is Plant))
            {
                profile = DefsOf.FS_Bushes;
            }

            bool usedFallback = false;
            if (profile == null)
            {
                profile = DefsOf.FS_Stoney;
                usedFallback = true;
            }

            // The creak sound replaces the normal one with probability creakChance, and only when
            // a creak sound is set; the default chance of 0 never picks it.
            SoundDef soundToPlay = profile.creakSound != null && Rand.Chance(profile.creakChance) ? profile.creakSound : profile.soundDef;

            SoundInfo info = SoundInfo.InMap(new TargetInfo(cell, map), MaintenanceType.None);
            info.volumeFactor = FootstepsMod.settings.volume;
            soundToPlay.PlayOneShot(info);

            // Logs only for a selected pawn. A missing profile is logged as an error rather than a
            // message.
            if (FootstepsMod.settings.enableDebugLogging && Find.Selector.IsSelected(pawn))
            {
                string pawnName = pawn.LabelShort;
                if (usedFallback)
                {
                    Log.Error($"[Footsteps] No footstep profile assigned for terrain: {terrain.defName} - using FS_Stoney fallback");
                }
                else
                {
                    Log.Message($"[Footsteps] {pawnName} walked on {terrain.defName}: {profile.defName} -> {soundToPlay.defName}");
                }
            }
        }

        private class PawnState
        {
            public float lastMovePercent;
            public int lastFootstepIndex;
            public IntVec3 lastNextCell;
            public float wasdDistance;
        }

        /// <summary>
        /// Any speed other than the three named ones, such as paused, uses the misc setting.
        /// </summary>
        private static bool IsSpeedEnabled(FootstepsSettings settings)
        {
            return Find.TickManager.CurTimeSpeed switch
            {
                TimeSpeed.Normal => settings.enableSpeed1,
                TimeSpeed.Fast => settings.enableSpeed2,
                TimeSpeed.Superfast => settings.enableSpeed3,
                _ => settings.enableSpeedMisc
            };
        }
    }
}
