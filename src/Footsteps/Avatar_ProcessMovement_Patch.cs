/*
 * Hooks the add-on's avatar movement so that directly controlled movement also makes footsteps. At
 * startup the static constructor finds the Avatar type, its ProcessMovement method, and its
 * physicsPosition and pawn fields by reflection. It patches that method only when the add-on is
 * active and all four are found. The prefix records the position before each movement call and the
 * postfix reads it again afterward. Both positions then go to FootstepManager.ProcessWASD, which
 * turns the distance covered into steps.
 */
using HarmonyLib;
using UnityEngine;
using Verse;
using System.Reflection;

namespace Footsteps
{
    [StaticConstructorOnStartup]
    public static class Avatar_ProcessMovement_Patch
    {
        static Avatar_ProcessMovement_Patch()
        {
            if (!ModsConfig.IsActive("exampleuser.PerspectiveShift"))
                return;

            var type = AccessTools.TypeByName("PerspectiveShift.Avatar");
            if (type == null)
            {
                Log.Error("Footsteps: PerspectiveShift.Avatar type not found.");
                return;
            }

            var method = AccessTools.Method(type, "ProcessMovement");
            if (method == null)
            {
                Log.Error("Footsteps: PerspectiveShift.Avatar.ProcessMovement method not found.");
                return;
            }

            physPosField = AccessTools.Field(type, "physicsPosition");
            pawnField = AccessTools.Field(type, "pawn");

            // If either field is missing, setup ends before patching, so the prefix and postfix
            // never run with a null FieldInfo.
            if (physPosField == null || pawnField == null)
            {
                Log.Error("Footsteps: Required fields in Avatar not found.");
                return;
            }

            var harmony = new Harmony("Footsteps.AvatarBridge");

            harmony.Patch(
                original: method,
                prefix: new HarmonyMethod(typeof(Avatar_ProcessMovement_Patch), nameof(Prefix)),
                postfix: new HarmonyMethod(typeof(Avatar_ProcessMovement_Patch), nameof(Postfix))
            );
        }

        private static readonly FieldInfo physPosField;
        private static readonly FieldInfo pawnField;

        /// <summary>
        /// Harmony hands the value captured here to the postfix of the same call through __state.
        /// </summary>
        public static void Prefix(object __instance, out Vector3? __state)
        {
            __state = (Vector3?)physPosField.GetValue(__instance);
        }

        public static void Postfix(object __instance, Vector3? __state)
        {
            Vector3? physPos = (Vector3?)physPosField.GetValue(__instance);
            if (__state == null || physPos == null) return;
            Vector3 oldPos = __state.Value;
            Vector3 newPos = physPos.Value;

            Pawn pawn = (Pawn)pawnField.GetValue(__instance);

            if (pawn != null)
            {
                FootstepManager.ProcessWASD(pawn, oldPos, newPos);
            }
        }
    }
}
