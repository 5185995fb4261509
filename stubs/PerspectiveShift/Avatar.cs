/*
 * Stand-in for the PerspectiveShift add-on: a directly controlled avatar that holds its pawn and
 * its physics position, moves by the movement it is given, and tells which pawn is the avatar.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace PerspectiveShift
{
    public class Avatar
    {
        public Pawn pawn;
        public Vector3 physicsPosition;

        public Avatar(Pawn pawn)
        {
            this.pawn = pawn;
            physicsPosition = new Vector3(pawn.Position.x + 0.5f, 0f, pawn.Position.z + 0.5f);
            State.current = this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessMovement(Vector3 movement)
        {
            physicsPosition += movement;
            pawn.Position = new IntVec3((int)MathF.Floor(physicsPosition.x), 0, (int)MathF.Floor(physicsPosition.z));
        }
    }

    public static class State
    {
        internal static Avatar current;
        public static bool IsAvatar(Pawn pawn) => current != null && current.pawn == pawn;
    }
}
