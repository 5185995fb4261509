/*
 * Stand-in for the game (Verse, RimWorld): maps with terrain, snow and things per cell, pawns,
 * path movement tick by tick, selection, time speed and chance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;

namespace Verse
{
    public record struct IntVec3(int x, int y, int z)
    {
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Map
    {
        public readonly TerrainGrid terrainGrid = new TerrainGrid();
        public readonly SnowGrid snowGrid = new SnowGrid();
        public readonly ThingGrid thingGrid = new ThingGrid();
    }

    public class TerrainGrid
    {
        private readonly Dictionary<IntVec3, TerrainDef> cells = new Dictionary<IntVec3, TerrainDef>();
        /// <summary>
        /// A cell that was never set gives null here. The game's grid has a terrain for every cell
        /// of its bounded map.
        /// </summary>
        public TerrainDef TerrainAt(IntVec3 c) => cells.GetValueOrDefault(c);
        public void SetTerrain(IntVec3 c, TerrainDef def) => cells[c] = def;
    }

    public class SnowGrid
    {
        private readonly Dictionary<IntVec3, float> depths = new Dictionary<IntVec3, float>();
        public float GetDepth(IntVec3 c) => depths.GetValueOrDefault(c);
        public void SetDepth(IntVec3 c, float depth) => depths[c] = depth;
    }

    public class ThingGrid
    {
        internal readonly List<Thing> things = new List<Thing>();
        public IEnumerable<Thing> ThingsAt(IntVec3 c) => things.Where(t => t.Position == c);
    }

    public class Thing
    {
        public IntVec3 Position;
        public Map Map;
        public bool Spawned => Map != null;
    }

    public static class GenSpawn
    {
        public static T Spawn<T>(T thing, IntVec3 cell, Map map) where T : Thing
        {
            thing.Position = cell;
            thing.Map = map;
            map.thingGrid.things.Add(thing);
            return thing;
        }
    }

    public class Pawn : Thing
    {
        public Faction Faction;
        public RaceProperties RaceProps = new RaceProperties();
        public string LabelShort;
        /// <summary>
        /// A fixed field here. In the game this is worked out from the pawn's stats and can change.
        /// </summary>
        public float TicksPerMoveCardinal = 10f;
        public readonly AI.Pawn_PathFollower pather;

        public Pawn() { pather = new AI.Pawn_PathFollower(this); }
        public void Tick() => pather.PatherTick();
    }

    public class RaceProperties
    {
        public bool Animal;
    }

    public static class Find
    {
        public static readonly Selector Selector = new Selector();
        public static readonly TickManager TickManager = new TickManager();
    }

    public class Selector
    {
        private readonly List<object> selected = new List<object>();
        public bool IsSelected(object obj) => selected.Contains(obj);
        public void Select(object obj) => selected.Add(obj);
        public void ClearSelection() => selected.Clear();
    }

    public class TickManager
    {
        public TimeSpeed CurTimeSpeed { get; set; } = TimeSpeed.Normal;
    }

    public enum TimeSpeed { Paused, Normal, Fast, Superfast, Ultrafast }

    public static class Rand
    {
        private static readonly Random random = new Random();
        public static bool Chance(float chance) => chance >= 1f || (chance > 0f && random.NextDouble() < chance);
    }
}

namespace Verse.AI
{
    /// <summary>
    /// Moves its pawn along the cells it was given: each tick the move percentage toward nextCell
    /// grows by one over the pawn's ticks per cell, and at 100% the pawn enters that cell.
    /// </summary>
    public class Pawn_PathFollower
    {
        public Pawn pawn;
        public IntVec3 nextCell;
        private readonly Queue<IntVec3> path = new Queue<IntVec3>();
        private bool moving;
        private int ticksMoved;
        private float movePercent;

        public Pawn_PathFollower(Pawn newPawn) { pawn = newPawn; }

        public bool MovingNow => moving;
        public float MovePercentage => movePercent;

        public void StartPath(IEnumerable<IntVec3> cells)
        {
            foreach (IntVec3 c in cells) path.Enqueue(c);
            if (!moving) SetupMoveIntoNextCell();
        }

        public void PatherTick()
        {
            if (!moving) return;
            TrySetMovePercent(Math.Min(1f, ++ticksMoved / pawn.TicksPerMoveCardinal));
            if (movePercent >= 1f)
            {
                pawn.Position = nextCell;
                SetupMoveIntoNextCell();
            }
        }

        private void SetupMoveIntoNextCell()
        {
            moving = path.TryDequeue(out nextCell);
            ticksMoved = 0;
            movePercent = 0f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TrySetMovePercent(float percent) => movePercent = percent;
    }
}

namespace RimWorld
{
    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();
    }

    public class Plant : Verse.Thing
    {
    }
}
