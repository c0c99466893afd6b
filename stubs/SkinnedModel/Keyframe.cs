// Stand-in for the SkinnedModel library's Keyframe: one bone's transform at one time of a clip.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// The local transform of one bone at one point in time.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Makes a keyframe for a bone at a time.
        /// </summary>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        /// <summary>
        /// Index of the bone this keyframe moves.
        /// </summary>
        public int Bone { get; private set; }

        /// <summary>
        /// Time from the start of the clip.
        /// </summary>
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// The bone's transform relative to its parent.
        /// </summary>
        public Matrix Transform { get; private set; }
    }
}
