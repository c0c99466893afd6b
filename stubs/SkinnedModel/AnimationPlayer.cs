// Stand-in for the SkinnedModel library's AnimationPlayer: named animations cut from frame ranges of a clip, with blended transitions.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays animations made from frame ranges of a model's clip and gives the bone matrices to
    /// draw the model with. Starting an animation blends into it from the current pose.
    /// </summary>
    public class AnimationPlayer
    {
        class Animation
        {
            public string Name;
            public TimeSpan Start, End;
            public TimeSpan Transition;
        }

        SkinningData skinningData;
        AnimationClip clip;
        List<TimeSpan> frameTimes = new List<TimeSpan>();
        Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        Animation current;
        TimeSpan currentTime;
        bool looping;

        Matrix[] blendFrom;
        TimeSpan blendTime, blendDuration;

        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        /// <summary>
        /// Playback rate; 1 is the clip's own speed.
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// Name of the animation playing, or null before one is started.
        /// </summary>
        public string CurrentAnimation
        {
            get { return current != null ? current.Name : null; }
        }

        /// <summary>
        /// Makes a player for a model's skeleton; its frames are those of the model's first clip.
        /// </summary>
        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            this.skinningData = skinningData;
            foreach (AnimationClip c in skinningData.AnimationClips.Values)
            {
                clip = c;
                break;
            }
            if (clip != null)
            {
                foreach (Keyframe k in clip.Keyframes)
                {
                    if (frameTimes.Count == 0 || frameTimes[frameTimes.Count - 1] != k.Time)
                        frameTimes.Add(k.Time);
                }
            }
            if (frameTimes.Count == 0)
                frameTimes.Add(TimeSpan.Zero);

            int bones = skinningData.BindPose.Count;
            boneTransforms = new Matrix[bones];
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
            skinningData.BindPose.CopyTo(boneTransforms, 0);
            Speed = 1f;
            UpdateWorldAndSkin(Matrix.Identity);
        }

        /// <summary>
        /// Names the frames startFrame to endFrame of the clip as an animation; starting it blends
        /// into it over transition seconds. Frames past the clip's end are its last frame.
        /// </summary>
        public void CreateAnimation(string name, int startFrame, int endFrame, float transition)
        {
            Animation a = new Animation();
            a.Name = name;
            a.Start = FrameTime(startFrame);
            a.End = FrameTime(endFrame);
            a.Transition = TimeSpan.FromSeconds(Math.Max(0f, transition));
            animations[name] = a;
        }

        /// <summary>
        /// Starts an animation from its first frame, blending from the current pose.
        /// </summary>
        public void StartClip(string name, bool loop = true)
        {
            Animation next = animations[name];
            blendFrom = (Matrix[])boneTransforms.Clone();
            blendTime = TimeSpan.Zero;
            blendDuration = next.Transition;
            Begin(next, loop);
        }

        /// <summary>
        /// Starts an animation from its first frame at once, with no blend.
        /// </summary>
        public void ResetToClip(string name, bool loop)
        {
            blendFrom = null;
            Begin(animations[name], loop);
            Pose();
            UpdateWorldAndSkin(Matrix.Identity);
        }

        /// <summary>
        /// Advances the animation by time (scaled by Speed) and rebuilds the bone matrices, the
        /// root placed by rootTransform. A looping animation wraps; another stops on its last frame.
        /// </summary>
        public void Update(TimeSpan time, Matrix rootTransform)
        {
            TimeSpan step = TimeSpan.FromTicks((long)(time.Ticks * Speed));
            if (current != null)
            {
                TimeSpan length = current.End - current.Start;
                currentTime += step;
                if (looping && length > TimeSpan.Zero)
                    currentTime = TimeSpan.FromTicks(currentTime.Ticks % length.Ticks);
                else if (currentTime > length)
                    currentTime = length;
            }
            Pose();

            if (blendFrom != null)
            {
                blendTime += step;
                if (blendTime >= blendDuration)
                {
                    blendFrom = null;
                }
                else
                {
                    float amount = (float)(blendTime.TotalSeconds / blendDuration.TotalSeconds);
                    for (int i = 0; i < boneTransforms.Length; i++)
                        boneTransforms[i] = Matrix.Lerp(blendFrom[i], boneTransforms[i], amount);
                }
            }
            UpdateWorldAndSkin(rootTransform);
        }

        /// <summary>
        /// The matrices that move each bone from the bind pose to the current pose.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }

        void Begin(Animation animation, bool loop)
        {
            current = animation;
            currentTime = TimeSpan.Zero;
            looping = loop;
        }

        TimeSpan FrameTime(int frame)
        {
            return frameTimes[Math.Max(0, Math.Min(frame, frameTimes.Count - 1))];
        }

        // Each bone takes its last keyframe at or before the current time of the clip.
        void Pose()
        {
            skinningData.BindPose.CopyTo(boneTransforms, 0);
            if (clip == null || current == null)
                return;
            TimeSpan time = current.Start + currentTime;
            foreach (Keyframe k in clip.Keyframes)
            {
                if (k.Time > time)
                    break;
                boneTransforms[k.Bone] = k.Transform;
            }
        }

        void UpdateWorldAndSkin(Matrix rootTransform)
        {
            for (int i = 0; i < boneTransforms.Length; i++)
            {
                int parent = skinningData.SkeletonHierarchy[i];
                worldTransforms[i] = boneTransforms[i] * (parent < 0 ? rootTransform : worldTransforms[parent]);
                skinTransforms[i] = skinningData.InverseBindPose[i] * worldTransforms[i];
            }
        }
    }
}
