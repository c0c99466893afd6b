// Stand-in for ProjectMercury.ParticleEffect: a group of emitters triggered, updated and copied together.
namespace ProjectMercury
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using ProjectMercury.Emitters;

    /// <summary>
    /// A particle effect: the emitters that release particles when the effect is triggered.
    /// </summary>
    public class ParticleEffect
    {
        /// <summary>
        /// The effect's emitters.
        /// </summary>
        public List<AbstractEmitter> Emitters { get; set; }

        /// <summary>
        /// Creates an effect with no emitters.
        /// </summary>
        public ParticleEffect()
        {
            Emitters = new List<AbstractEmitter>();
        }

        /// <summary>
        /// Makes every emitter release particles at the given screen position (Z is ignored).
        /// </summary>
        public void Trigger(ref Vector3 position)
        {
            Vector2 at = new Vector2(position.X, position.Y);
            foreach (AbstractEmitter emitter in Emitters)
            {
                emitter.Trigger(at);
            }
        }

        /// <summary>
        /// Ages and moves the particles of every emitter.
        /// </summary>
        public void Update(float deltaSeconds)
        {
            foreach (AbstractEmitter emitter in Emitters)
            {
                emitter.Update(deltaSeconds);
            }
        }

        /// <summary>
        /// A copy with its own emitters (settings and texture copied, no live particles, not initialised).
        /// </summary>
        public ParticleEffect DeepCopy()
        {
            ParticleEffect copy = new ParticleEffect();
            foreach (AbstractEmitter emitter in Emitters)
            {
                copy.Emitters.Add(emitter.DeepCopy());
            }
            return copy;
        }
    }
}
