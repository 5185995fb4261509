/*
 * Stand-in for the game (Verse, RimWorld): the defs the mod reads, their database and the
 * attributes that mark startup classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class Def
    {
        public string defName;
        public List<DefModExtension> modExtensions;

        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
        public bool HasModExtension<T>() where T : DefModExtension => GetModExtension<T>() != null;
        public override string ToString() => defName;
    }

    public class DefModExtension
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        /// <summary>
        /// Builds a new filtered list on each call, so adding to it changes nothing. The game
        /// returns its own stored list.
        /// </summary>
        public static List<T> AllDefsListForReading => LoadedModManager.defs.OfType<T>().ToList();
        public static T GetNamedSilentFail(string defName) => AllDefsListForReading.Find(d => d.defName == defName);
    }

    public class TerrainDef : Def
    {
        public enum TerrainCategoryType { Misc, Soil, Sand, StoneTerrain }

        public TerrainCategoryType categoryType;
        public List<string> tags;
        public List<StuffCategoryDef> stuffCategories;
        public List<ThingDefCountClass> costList;

        public bool IsWater => tags != null && tags.Contains("Water");
        public bool MadeFromStuff => !stuffCategories.NullOrEmpty();
    }

    public class ThingDef : Def
    {
        public StuffProperties stuffProps;
    }

    public class StuffProperties
    {
        public List<StuffCategoryDef> categories;
    }

    public class ThingDefCountClass
    {
        /// <summary>
        /// Has no count field, unlike the game's class, which also holds the amount.
        /// </summary>
        public ThingDef thingDef;
    }

    public class StuffCategoryDef : Def
    {
    }

    public class SoundDef : Def
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }
}

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute
    {
    }

    [DefOf]
    public static class StuffCategoryDefOf
    {
        public static Verse.StuffCategoryDef Stony;
    }
}
