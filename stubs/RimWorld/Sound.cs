/*
 * Stand-in for the game's audio (Verse.Sound): plays nothing, records and prints each one-shot
 * sound with its cell and volume.
 */
using System;
using System.Collections.Generic;

namespace Verse
{
    public record struct TargetInfo(IntVec3 Cell, Map Map);
}

namespace Verse.Sound
{
    public enum MaintenanceType { None }

    public struct SoundInfo
    {
        public TargetInfo Target;
        public float volumeFactor;

        /// <summary>
        /// The maintenance argument is dropped here, while the game stores it on the returned info.
        /// </summary>
        public static SoundInfo InMap(TargetInfo target, MaintenanceType maint) =>
            new SoundInfo { Target = target, volumeFactor = 1f };
    }

    public static class SoundStarter
    {
        public static readonly List<(SoundDef Def, IntVec3 Cell, float Volume)> Played = new List<(SoundDef, IntVec3, float)>();

        public static void PlayOneShot(this SoundDef soundDef, SoundInfo info)
        {
            Played.Add((soundDef, info.Target.Cell, info.volumeFactor));
            Console.WriteLine($"Footstep: {soundDef.defName} at {info.Target.Cell}, volume {info.volumeFactor:0.##}");
        }
    }
}
