// Stand-in for ProjectMercury.Emitters.AbstractEmitter: releases, ages and moves particles.
namespace ProjectMercury.Emitters
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// An emitter: on each trigger it releases ReleaseQuantity particles that live Term seconds,
    /// moving at ReleaseSpeed pixels a second, in the release colour, opacity and scale (size in pixels).
    /// </summary>
    public abstract class AbstractEmitter
    {
        internal static readonly System.Random Random = new System.Random();

        internal Vector2[] Positions;
        internal Vector2[] Velocities;
        internal float[] Ages;
        internal float[] Sizes;
        internal int ActiveCount;

        /// <summary>
        /// The most particles alive at once.
        /// </summary>
        public int Budget { get; set; } = 100;

        /// <summary>
        /// Seconds each particle lives.
        /// </summary>
        public float Term { get; set; } = 1f;

        /// <summary>
        /// Particles released per trigger.
        /// </summary>
        public int ReleaseQuantity { get; set; } = 1;

        /// <summary>
        /// Speed of released particles in pixels a second.
        /// </summary>
        public Range ReleaseSpeed { get; set; }

        /// <summary>
        /// Size of released particles in pixels.
        /// </summary>
        public Range ReleaseScale { get; set; } = new Range(16f, 16f);

        /// <summary>
        /// Colour of released particles.
        /// </summary>
        public Vector3 ReleaseColour { get; set; } = Vector3.One;

        /// <summary>
        /// Opacity of released particles.
        /// </summary>
        public float ReleaseOpacity { get; set; } = 1f;

        /// <summary>
        /// Asset name of the particle texture, under the game's particle texture folder.
        /// </summary>
        public string ParticleTextureAssetPath { get; set; }

        /// <summary>
        /// The texture particles are drawn with.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D ParticleTexture { get; set; }

        /// <summary>
        /// Whether Initialise has made the particle buffers.
        /// </summary>
        [ContentSerializerIgnore]
        public bool Initialised { get; private set; }

        /// <summary>
        /// Makes the particle buffers for Budget particles.
        /// </summary>
        public void Initialise()
        {
            Positions = new Vector2[Budget];
            Velocities = new Vector2[Budget];
            Ages = new float[Budget];
            Sizes = new float[Budget];
            ActiveCount = 0;
            Initialised = true;
        }

        /// <summary>
        /// Releases ReleaseQuantity particles around the given position, as many as the budget allows.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            for (int i = 0; i < ReleaseQuantity && ActiveCount < Budget; i++)
            {
                Vector2 offset;
                Vector2 direction;
                GenerateOffsetAndDirection(out offset, out direction);
                Positions[ActiveCount] = position + offset;
                Velocities[ActiveCount] = direction * ReleaseSpeed.Sample(Random);
                Ages[ActiveCount] = 0f;
                Sizes[ActiveCount] = ReleaseScale.Sample(Random);
                ActiveCount++;
            }
        }

        /// <summary>
        /// Ages and moves the live particles, dropping those past their Term.
        /// </summary>
        public void Update(float deltaSeconds)
        {
            int i = 0;
            while (i < ActiveCount)
            {
                Ages[i] += deltaSeconds;
                if (Ages[i] >= Term)
                {
                    ActiveCount--;
                    Positions[i] = Positions[ActiveCount];
                    Velocities[i] = Velocities[ActiveCount];
                    Ages[i] = Ages[ActiveCount];
                    Sizes[i] = Sizes[ActiveCount];
                    continue;
                }
                Positions[i] += Velocities[i] * deltaSeconds;
                i++;
            }
        }

        /// <summary>
        /// A copy of this emitter's settings and texture, with no particles and not initialised.
        /// </summary>
        public AbstractEmitter DeepCopy()
        {
            AbstractEmitter copy = (AbstractEmitter)MemberwiseClone();
            copy.Positions = null;
            copy.Velocities = null;
            copy.Ages = null;
            copy.Sizes = null;
            copy.ActiveCount = 0;
            copy.Initialised = false;
            return copy;
        }

        /// <summary>
        /// Where a new particle starts relative to the trigger position, and its unit direction.
        /// </summary>
        protected abstract void GenerateOffsetAndDirection(out Vector2 offset, out Vector2 direction);
    }
}
