// Stand-in for the SkinnedModel library's AnimationClip: keyframes sorted by time.
using System;
using System.Collections.Generic;

namespace SkinnedModel
{
    /// <summary>
    /// A stretch of animation: keyframes for every bone, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        /// <summary>
        /// Makes a clip from its length and its keyframes (sorted by time); the length is not kept.
        /// </summary>
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Keyframes = keyframes;
        }

        /// <summary>
        /// Keyframes of all bones, sorted by time.
        /// </summary>
        public List<Keyframe> Keyframes { get; private set; }
    }
}
