/*
 * RimWorld's DefOf mechanism fills these fields with the profile defs whose defName equals each
 * field name.
 */
using RimWorld;

#pragma warning disable CS0649

namespace Footsteps
{
    [DefOf]
    public static class DefsOf
    {
        public static FootstepProfileDef FS_Bushes;
        public static FootstepProfileDef FS_Stoney;
        public static FootstepProfileDef FS_Water;
        public static FootstepProfileDef FS_Snowy;
    }
}
