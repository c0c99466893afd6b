/*
 * Gives the Tera character glowing shards that circle it and a delayed extra shot.
 * ProjectileManagerTera owns the shards and their renderer lights. Tera.Update moves the shards
 * each frame before running the base update. When ShootProjectile finds a shard, it removes the
 * oldest one and its light, fires normally, and arms a countdown. When the countdown passes zero,
 * Update fires one more shot in the stored direction through the base method. Reset removes every
 * shard light and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Firebird
{
    class Tera : AbstractCharacter
    {
        /// <summary>
        /// Filled from the TeraTurboChargedSpellMax config value by the manager's constructor.
        /// </summary>
        protected int turboChargedSpellMax;
        public ProjectileManagerTera projectileManager;
        /// <summary>
        /// Holds Tera's shards. Every shard in projectileList has its light registered with the
        /// renderer, so any removal must also call RemoveLight, as Reset and ShootProjectile do.
        /// </summary>
        public class ProjectileManagerTera
        {
            GModel caleoPModel;
            GModel noxPModel;
            GModel vitreusPModel;
            GModel teraPModel;
            Tera tera;
            public List<TeraSpecialDefenseProjectile> projectileList;
            public ProjectileManagerTera(Tera tera)
            {
                this.projectileList = new List<TeraSpecialDefenseProjectile>();
                this.tera = tera;
                tera.turboChargedSpellMax = (int)Talmevik.Config.GetValue("TeraTurboChargedSpellMax");
                caleoPModel = Game1.graphics.GetModel("Game\\Projectile\\fireball");
                noxPModel = Game1.graphics.GetModel("Game\\Projectile\\fireball");
                vitreusPModel = Game1.graphics.GetModel("Game\\Projectile\\icecrystal");
                teraPModel = Game1.graphics.GetModel("Game\\Projectile\\icecrystal");

            }
            public void AddProjectile(AbstractCharacter aCharacter, Vector2 projectilePosition, Vector2 teraPosition)
            {
                //Adds a new orbiting projectile to the projectileList
                if (projectileList.Count > 3)
                {
                    return;
                }
                TeraSpecialDefenseProjectile projectile = null;
                    
                    projectile = new TeraSpecialDefenseProjectile(teraPModel, projectilePosition, tera);
                    
                projectileList.Add(projectile);
                // Registering the light here pairs with the RemoveLight calls wherever a shard
                // leaves the list.
                Game1.graphics.AddDynamicLight(projectile.light);
            }
            public void Update()
            {
                //Updates the orbiting projectiles
                foreach (TeraSpecialDefenseProjectile t in projectileList)
                {
                    t.Update();
                }
            }
            public void Draw()
            {
                //Draws the orbiting projectiles
                foreach (TeraSpecialDefenseProjectile t in projectileList)
                {
                    t.Draw();
                }
            }
        }

        /// <summary>
        /// One shard that circles its Tera at a fixed radius, carrying a yellow point light that
        /// follows it.
        /// </summary>
        public class TeraSpecialDefenseProjectile
        {
            public GModel gModel;
            public Vector2 position;
            public float angle;
            public Vector2 initialPosition;
            public Tera tera;
            public float startAngle;
            public float yaw;
            public float pitch;
            public int orbitRadius;
            public Light light { get; set; }
            public int projOrbitRotationOffset;
            public TeraSpecialDefenseProjectile(GModel gModel, Vector2 projectilePosition, Tera tera)
            {
                //Constructor, takes in the model, initial position and parent Tera
                this.tera = tera;
                
                projOrbitRotationOffset = 0;
                // Offset of the spawn point from the collider. Its angle becomes the shard's
                // starting phase, so shards spawned at different spots keep their spacing on the
                // circle.
                initialPosition = projectilePosition - tera.collider.Position;
                this.gModel = gModel;
                position = projectilePosition;
                // Orbit radius used by Update.
                orbitRadius = 6;
                startAngle = (float)Math.Atan2(initialPosition.Y, initialPosition.X);
                yaw = 0;
                pitch = 0;
                angle = 0f;
                // The first Update overwrites this with a position rebuilt from the collider
                // centre.
                position = tera.collider.Position + projectilePosition + new Vector2(ColliderWidth / 2f, ColliderHeight / 2f);
                this.light = new Light();
                light.Type = LightType.Point;
                light.Color = Color.Yellow;
                light.Intensity = 3f;
                // Z stays 0, since Update only copies X and Y afterward.
                light.Location = new Vector3(tera.collider.Position + projectilePosition + new Vector2(ColliderWidth / 2f, ColliderHeight / 2f), 0);
            }

            public void Draw()
            {
                Game1.graphics.DrawModel(gModel, new Vector3(position, 0), Quaternion.CreateFromYawPitchRoll(yaw, pitch, angle), 4f);
            }

            public void Update()
            {
                // The effect fires at last frame's position, before the shard moves.
                ParticleManager.triggerEffect(ParticleType.TeraSpecial, position);
                
                // The position is rebuilt from the collider centre each frame rather than
                // accumulated, so the shard follows Tera with no drift.
                position = tera.collider.Center;
                int y = -1;
                int x = -3;
                position.Y += (ColliderWidth / 2f + y);
                position.X += (ColliderHeight / 2f + x);
                // Point on a circle of radius orbitRadius at phase angle + startAngle. For example,
                // startAngle 0 and angle 0 put the shard 6 units further along X than the adjusted
                // centre.
                position.X += (float)(Math.Cos(angle+startAngle) * orbitRadius);
                position.Y += (float)(Math.Sin(angle+startAngle) * orbitRadius);
                light.Location.X = position.X;
                light.Location.Y = position.Y;
                // Angle falls by 0.05 per update and snaps to 0 once it is below -2π. Starting
                // from 0, it takes 126 steps to reach -6.30, so one cycle lasts 127 updates.
                if (angle > -2 * Math.PI)
                {
                    angle -= .05f;
                }
                else
                {
                    angle = 0f;
                }
            }
        }
        /// <summary>
        /// Burst state. ShootProjectile sets it when a shard is spent, and Update clears it once
        /// the delayed shot fires.
        /// </summary>
        public bool burstActive;
        float nextShotCountdown;
        Vector2 burstDirection;
        public Tera(ControlMethod controller,
                CharacterManager characterManager,
                PhysicsManager physicsManager,
                int team,
                PlayerIndex player,
                String name,
                int playerHealth
            )
            : base(controller, characterManager, physicsManager, team, player, "Tera", name, playerHealth, Character.TERA)
            //The character Tera
        {
            projectileType = ProjectileType.Tera;
            projectileManager = new ProjectileManagerTera(this);
        }
        public override void DoBlock()
        {
            // Subtracting (0, -2) adds 2 to Y, so the shield effect sits 2 units off the collider
            // position.
            ParticleManager.triggerEffect(ParticleType.VitreusShield, collider.Position - new Vector2(0, -2));
            
            // Horizontal speed is zeroed only on the ground. Vertical speed is kept, so a fall or
            // jump continues.
            if (collider.IsStanding)
            {
                collider.Velocity = new Vector2(0, collider.Velocity.Y);
            }
        }
        public override void Reset()
        {
            base.Reset();
            // projectileManager is only assigned after the base constructor, so this check covers
            // a Reset that runs while it is still null.
            if (projectileManager != null)
            {
                //Clears all things created by projectileManager from memory
                for (int i = 0; i < projectileManager.projectileList.Count; i++)
                {
                    Game1.graphics.RemoveLight(projectileManager.projectileList[i].light);
                }
                projectileManager.projectileList.Clear();
            }
        }
        public override void Update(GameTime gameTime)
        {
            projectileManager.Update();
            // The countdown is in seconds of game time. The shot fires on the first update where
            // the countdown drops below zero, so the real delay rounds up to a frame.
            if (burstActive)
            {
                nextShotCountdown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (nextShotCountdown < 0.0f)
                {
                    // Calls the base method, not this override, so the follow-up shot neither
                    // spends another shard nor re-arms the burst.
                    base.ShootProjectile(burstDirection);
                    burstActive = false;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Shoots the player projectile. If an orbiting projectile is available, it is consumed
        /// and a second shot follows after a short delay.
        /// </summary>
        /// <param name="attackVector">Direction of the shot</param>
        public override void ShootProjectile(Vector2 attackVector)
        {
            // If a burst is already pending and another shard is found, the countdown resets and
            // the direction is replaced, so at most one delayed shot is pending.
            if (projectileManager.projectileList.Count > 0)
            {
                nextShotCountdown = Talmevik.Config.GetValue("TeraBurstDelay");
                burstDirection = attackVector;
                burstActive = true;
                // Index 0 is the oldest shard, since AddProjectile appends.
                Game1.graphics.RemoveLight(projectileManager.projectileList[0].light);
                projectileManager.projectileList.RemoveAt(0);
            }
            // The normal shot fires whether or not a shard was spent.
            base.ShootProjectile(attackVector);
        }

        public override void Draw(bool deferred)
        {
            // Shards are drawn only in the deferred pass, while the base Draw runs in both passes.
            if (deferred)
            {
                projectileManager.Draw();
            }
            base.Draw(deferred);
        }
    }
}
