/*
 * Runs after each move-percent update on a path follower and passes moving pawns to
 * FootstepManager for step counting.
 */
using HarmonyLib;
using UnityEngine;
using Verse;
using Verse.AI;

namespace Footsteps
{
    [HarmonyPatch(typeof(Pawn_PathFollower), "TrySetMovePercent")]
    public static class PawnPathFollower_TrySetMovePercent_Patch
    {
        public static void Postfix(Pawn_PathFollower __instance)
        {
            if (__instance.MovingNow)
            {
                FootstepManager.TryPlayFootstep(__instance);
            }
        }
    }
}
