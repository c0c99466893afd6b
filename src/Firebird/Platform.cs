/*
 * A level platform: collision and behaviour flags, hit points, a disable timer that drives
 * destruction and respawn, and drawing from the physics collider's pose. Update copies the
 * collider's position and rotation each frame and counts the timer down while the platform is
 * disabled and Respawns is set. Enabled is simply the timer being at or below zero. Hit and
 * TriggerMercy disable the platform by setting the timer to RespawnInterval; Respawn and Reset
 * clear it. Collider is not set by the constructors and must be assigned before Update or
 * RecalculateWorldTransform.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Firebird
{
    class Platform
    {
        public bool Icy { get; set; }
        public bool OneSided { get; set; }
        public bool PlayerCollidable { get; set; }
        public bool SpellCollidable { get; set; }
        public bool Explodes { get; set; }
        public float ExplosionRadius { get; set; }
        public bool Destructible { get; set; }
        private int _HitPoints;
        /// <summary>
        /// Setting the maximum also refills the current count, so a platform configured mid-round
        /// starts at full health.
        /// </summary>
        public int HitPoints
        {
            get { return _HitPoints; }
            set
            {
                this.currentHitPoints = value;
                this._HitPoints = value;
            }
        }
        private float disableTimer;
        private float currentHitPoints;
        public bool Mercy { get; set; }
        public bool Respawns { get; set; }
        public bool isHill { get; set; }
        public float RespawnInterval { get; set; }
        /// <summary>
        /// With RespawnInterval 3 and Respawns set, three Updates of dt 1 bring the timer to 0 and
        /// the platform is enabled again.
        /// </summary>
        public bool Enabled { get { return (disableTimer <= 0); } }

        public float Depth { get; set; }

        private Matrix worldTransform;
        
        private Vector3 position;
        public Vector3 drawOffset = Vector3.Zero;
        public Quaternion ModelRotation;
        private float rotation;
        public PlatformCollider Collider;

        private GModel gmodel;
        private float scale;

        /// <summary>
        /// Defaults: solid, collides with players and spells, no explosion, zero hit points and
        /// scale 1.
        /// </summary>
        private Platform()
        {
            Icy = false;
            OneSided = false;
            PlayerCollidable = true;
            SpellCollidable = true;
            Explodes = false;
            Mercy = false;
            RespawnInterval = 0;
            disableTimer = 0;
            currentHitPoints = 0;
            scale = 1;
        }

        public Platform(GModel model)
            : this()
        {
            this.Collider = null;
            this.gmodel = model;
        }

        /// <summary>
        /// Like the other constructor this leaves Collider unset; only the scale differs.
        /// </summary>
        public Platform(GModel model, float scale)
            : this()
        {
            this.gmodel = model;
            this.scale = scale;
        }

        public static Platform CreateSolidPlatform(GModel gmodel)
        {
            return new Platform(gmodel);
        }

        public static Platform CreateIcyPlatform(GModel gmodel)
        {
            Platform p = new Platform(gmodel);
            p.Icy = true;
            return p;
        }

        /// <summary>
        /// One-sided platforms let spells pass through.
        /// </summary>
        public static Platform CreateOneSidedPlatform(GModel gmodel)
        {
            Platform p = new Platform(gmodel);
            p.OneSided = true;
            p.SpellCollidable = false;
            return p;
        }

        /// <summary>
        /// Takes one hit point; at zero or below it disables the platform for RespawnInterval,
        /// refills the hit points and returns Explodes so the caller can set off an explosion. With
        /// HitPoints 2 the first hit returns false and the second disables it; with the default 0
        /// the first hit already does.
        /// </summary>
        public bool Hit()
        {
            if ((currentHitPoints -= 1) <= 0)
            {
                disableTimer = RespawnInterval;
                currentHitPoints = HitPoints;
                return Explodes;
            }
            return false;
        }

        /// <summary>
        /// Disables the platform only when Mercy is set; otherwise nothing changes.
        /// </summary>
        public void TriggerMercy()
        {
            if (Mercy)
                disableTimer = RespawnInterval;
        }

        public void Respawn()
        {
            disableTimer = 0;
        }

        /// <summary>
        /// Unlike Respawn, this also restores hit points.
        /// </summary>
        public void Reset()
        {
            disableTimer = 0;
            currentHitPoints = HitPoints;
        }

        /// <summary>
        /// When Respawns is false the timer never runs down, so a disabled platform stays off until
        /// Respawn or Reset.
        /// </summary>
        public void Update(float dt)
        {
            position = new Vector3(Collider.Position.X, Collider.Position.Y, this.Depth);
            rotation = Collider.Rotation;
            if (Respawns && !Enabled)
                disableTimer -= dt;
        }

        /// <summary>
        /// Draws at the pose copied in the last Update; disabled platforms are not drawn.
        /// </summary>
        public void Draw()
        {
            if (gmodel != null && Enabled)
            {
                Game1.graphics.DrawModel(gmodel, this.position + drawOffset, Quaternion.CreateFromYawPitchRoll(0, 0, rotation) * ModelRotation, scale);
            }
        }

        /// <summary>
        /// The matrix is built from the first mesh's parent bone, then scale, rotation, then
        /// translation plus drawOffset; with XNA row vectors these apply left to right. The
        /// quaternion is normalised so the rotation does not scale the model.
        /// </summary>
        public void RecalculateWorldTransform()
        {
            Quaternion qRot = Quaternion.CreateFromYawPitchRoll(0, 0, Collider.Rotation) * ModelRotation;
            qRot.Normalize();
            position = new Vector3(Collider.Position, this.Depth);
            worldTransform = gmodel.model.Bones[gmodel.model.Meshes[0].ParentBone.Index].Transform
                 * Matrix.CreateScale(scale)
                 * Matrix.CreateFromQuaternion(qRot)
                 * Matrix.CreateTranslation(new Vector3(Collider.Position.X, Collider.Position.Y, this.Depth) + drawOffset);
        }

        /// <summary>
        /// Returns the transform from the last RecalculateWorldTransform call.
        /// </summary>
        public Matrix GetDrawTransform()
        {
            return worldTransform;
        }


    }
}
