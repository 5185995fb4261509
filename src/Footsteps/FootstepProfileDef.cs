/*
 * Describes a footstep sound, an optional creak with its chance, and the stuff categories or
 * materials that match terrain automatically.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;

namespace Footsteps
{
    public class FootstepProfileDef : Def
    {
        public SoundDef soundDef;
        public SoundDef creakSound;
        public float creakChance = 0f;
        public List<StuffCategoryDef> stuffCategories;
        public List<ThingDef> materials;
    }
}
