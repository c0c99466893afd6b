/*
 * Defines the state and behaviour shared by every spell projectile: the owning ProjectileManager,
 * a model, a physics collider, a point light and a speed that is kept in step with the collider's
 * velocity. Each frame, Update copies the collider's velocity, position and radius into fields
 * that Draw reads, and moves the light along with the collider. Subclasses supply Augment, and Die
 * removes the light and then notifies OnDestroyed subscribers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    abstract class AbstractProjectile
    {
        public delegate void ProjectileDestroyed(AbstractProjectile p);
        public event ProjectileDestroyed OnDestroyed;

        protected ProjectileManager owner;
        protected GModel gmodel;
        protected int augmentTimes;
        public ProjectileCollider collider;
        protected float damage;
        public PlayerIndex playerIndex;
        public int team;

        protected Quaternion rotation = Quaternion.Identity;

        private float mCurrentSpeed;

        public int projectileID;
        public int turboCharge;

        public Light Light { get; set; }

        /// <summary>
        /// Implementations either remove themselves and return null, return new projectiles created
        /// through the owner, or return a list that holds only themselves.
        /// </summary>
        public abstract List<AbstractProjectile> Augment();

        public AbstractProjectile(ProjectileManager owner, GModel gmodel, Vector2 position) {
            this.owner = owner;
            this.gmodel = gmodel;
            CurrentSpeed = StartSpeed;
        }

        public virtual float Radius { get { return Talmevik.Config.GetValue("MoveProjectileRadius"); } }
        public virtual float StartSpeed { get { return Talmevik.Config.GetValue("MoveSpellSpeed"); } }
        public virtual float MinSpeed { get { return Talmevik.Config.GetValue("MoveSpellSpeedMinimum"); } }
        public virtual float SpeedReduction { get { return Talmevik.Config.GetValue("MoveSpellSpeedReduction"); } }

        public float CurrentSpeed {
            get {
                return mCurrentSpeed; 
            } 
            // Rescales the current velocity to the new magnitude and keeps its direction. When the
            // collider is absent or at rest, only the stored value changes; in both constructors
            // collider is still null, so this is the case there.
            set {
                if (collider != null && collider.Velocity != Vector2.Zero)
                {
                    collider.Velocity = Vector2.Normalize(collider.Velocity) * value;
                }
                mCurrentSpeed = value;    
            }
        }
        /// <summary>
        /// The light is removed before any subscriber hears of the destruction.
        /// </summary>
        public void Die ()
        {

            Game1.graphics.RemoveLight(Light);
            if (OnDestroyed != null)
            {
                OnDestroyed(this);
            }
        }
        public void setPlayer(PlayerIndex player)
        {
            playerIndex = player;
        }
        public void setTeam(int team) { this.team = team; }

        public AbstractProjectile(ProjectileManager owner, GModel gmodel, Vector2 position, int parentAugmentTimes) {
            this.owner = owner;
            this.gmodel = gmodel;
            // A child counts one more augment than its parent; the other constructor leaves
            // augmentTimes at zero.
            this.augmentTimes = parentAugmentTimes + 1;
            CurrentSpeed = StartSpeed;
        }

        protected Vector2 velocity;
        protected Vector3 position;
        protected float radius;

        /// <summary>
        /// Draw reads only these cached fields, so it shows the collider state as of the last
        /// Update.
        /// </summary>
        public virtual void Update(GameTime gameTime) {
            velocity = collider.Velocity;
            position = new Vector3(collider.Position, 0f);
            radius = collider.Radius;

            Light.Location.X = collider.Position.X;
            Light.Location.Y = collider.Position.Y;
        }

        public virtual void Draw(bool deferred) {
            if (deferred) {
                Vector2 direction = velocity;
                if (direction != Vector2.Zero)
                    direction.Normalize();
                float angle = (float)Math.Atan2(direction.Y, direction.X);
                // The model is scaled to four times the collider radius and rolled about Z so that
                // it points along the velocity.
                Game1.graphics.DrawModel(gmodel, position, Quaternion.CreateFromYawPitchRoll(0, 0, angle), radius * 4);
            }
        }
    }
}
