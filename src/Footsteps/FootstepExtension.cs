/*
 * Attaches an explicit footstep profile to a def; terrain checks it first.
 */
using Verse;

namespace Footsteps
{
    public class FootstepExtension : DefModExtension
    {
        public FootstepProfileDef footstepProfile;
    }
}
