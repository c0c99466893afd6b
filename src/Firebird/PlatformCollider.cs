/*
 * Wraps a platform's fixture with its width and height and orders platforms by descending Y,
 * breaking ties by ascending X.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace Firebird
{
    class PlatformCollider : Collider, IComparable
    {
        internal Platform platform;
        public float Height { get; private set; }
        public float Width { get; private set; }


        public PlatformCollider(Fixture f, Platform platform, float width, float height) : base(f)
        {
            this.platform = platform;
            Height = height;
            Width = width;
        }


        public int CompareTo(Object obj)
        {
            PlatformCollider other = (PlatformCollider)obj;
            // The signs of the differences order them, so Y values of 5.0 and 4.6 do not compare
            // as equal.
            if (Position.Y == other.Position.Y)
                return Math.Sign(Position.X - other.Position.X);
            return Math.Sign(other.Position.Y - Position.Y);
        }
    }
}
