// Stand-in for the SkinnedModel library's SkinningData: a skinned model's skeleton and clips.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// The skeleton (bind pose, inverse bind pose, parent of each bone) and the animation clips
    /// of a skinned model.
    /// </summary>
    public class SkinningData
    {
        /// <summary>
        /// Makes skinning data from clips and skeleton.
        /// </summary>
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        /// <summary>
        /// Clips by name.
        /// </summary>
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Each bone's transform relative to its parent at rest.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Inverse of each bone's rest transform in model space.
        /// </summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Index of each bone's parent (-1 for the root); parents come before their children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }
    }
}
