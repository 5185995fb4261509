/*
 * Creates the settings and applies the attribute-declared Harmony patches when RimWorld constructs
 * the mod, and draws the settings window. FootstepsSettings holds every option and saves them
 * through ExposeData. FootstepManager reads the static settings field on each step, so slider and
 * checkbox changes apply at once.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace Footsteps
{
    public class FootstepsMod : Mod
    {
        public static FootstepsSettings settings;

        public FootstepsMod(ModContentPack pack) : base(pack)
        {
            // Assigned before patching so that the static field is set before any patched movement
            // code reads it.
            settings = GetSettings<FootstepsSettings>();
            var harmony = new Harmony("FootstepsMod");

            // PatchAll applies the HarmonyPatch-marked classes in this assembly, such as the
            // path-follower patch; the avatar patch is applied separately by its own static
            // constructor.
            harmony.PatchAll();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.Label("FS_FootstepVolume".Translate(settings.volume.ToStringPercent()));
            settings.volume = listing.Slider(settings.volume, 0f, 1f);

            listing.Gap();
            listing.CheckboxLabeled("FS_EnableFootsteps1x".Translate(), ref settings.enableSpeed1);
            listing.CheckboxLabeled("FS_EnableFootsteps2x".Translate(), ref settings.enableSpeed2);
            listing.CheckboxLabeled("FS_EnableFootsteps3x".Translate(), ref settings.enableSpeed3);
            listing.CheckboxLabeled("FS_EnableFootstepsMisc".Translate(), ref settings.enableSpeedMisc);
            listing.CheckboxLabeled("FS_EnableFootstepsAnimals".Translate(), ref settings.enableAnimals);

            listing.CheckboxLabeled("FS_LimitFootstepsPlayerFaction".Translate(), ref settings.limitToPlayerFaction);
            // The player-character limit only has an effect when the add-on's IsAvatar check was
            // found, so its checkbox is shown only while the add-on is active.
            if (ModsConfig.IsActive("exampleuser.PerspectiveShift"))
            {
                listing.CheckboxLabeled("FS_LimitFootstepsPlayerCharacter".Translate(), ref settings.limitToPlayerCharacter);
            }

            listing.Gap();
            listing.CheckboxLabeled("FS_EnableDebugLogging".Translate(), ref settings.enableDebugLogging);

            listing.Gap();
            listing.Label("FS_FootstepRate".Translate(settings.footstepRate.ToString("F1")));
            // Keeps the rate between 0.5 and 5 steps per cell of path movement.
            settings.footstepRate = listing.Slider(settings.footstepRate, 0.5f, 5f);

            listing.End();
        }

        public override string SettingsCategory()
        {
            return Content.Name;
        }
    }

    public class FootstepsSettings : ModSettings
    {
        public float volume = 0.5f;

        public bool enableSpeed1 = true;
        public bool enableSpeed2 = true;
        public bool enableSpeed3 = true;
        public bool enableSpeedMisc = true;
        public bool enableAnimals = true;

        public float footstepRate = 2f;
        public bool limitToPlayerFaction = false;
        public bool limitToPlayerCharacter = false;
        public bool enableDebugLogging = false;

        /// <summary>
        /// The keys are the saved names and the third arguments repeat the field defaults, so a
        /// missing or renamed key loads the default.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref volume, "volume", 0.5f);

            Scribe_Values.Look(ref enableSpeed1, "enableSpeed1", true);
            Scribe_Values.Look(ref enableSpeed2, "enableSpeed2", true);
            Scribe_Values.Look(ref enableSpeed3, "enableSpeed3", true);
            Scribe_Values.Look(ref enableSpeedMisc, "enableSpeedMisc", true);
            Scribe_Values.Look(ref enableAnimals, "enableAnimals", true);

            Scribe_Values.Look(ref limitToPlayerFaction, "limitToPlayerFaction", false);
            Scribe_Values.Look(ref limitToPlayerCharacter, "limitToPlayerCharacter", false);
            Scribe_Values.Look(ref enableDebugLogging, "enableDebugLogging", false);

            Scribe_Values.Look(ref footstepRate, "footstepRate", 2f);
        }
    }
}
