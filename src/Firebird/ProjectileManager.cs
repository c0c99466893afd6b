/*
 * Keeps the list of live projectiles and handles their creation, per-frame update, drawing,
 * collisions and removal. AddProjectile builds a projectile of the requested type, gives it a
 * physics collider, velocity, an ID and a light, and appends it. HandleCollision and the round-end
 * branch of Update turn live projectiles into ExplosionProjectile entries. These stay in the list
 * until they report IsDead, and Draw skips them. Removal always goes through RemoveProjectile,
 * which calls Die, destroys the collider and drops the entry. LoadAssets must run before
 * AddProjectile, since the models are assigned there.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class ProjectileManager
    {
        private LevelManager levelManager;
        public int ProjectilesCount { get { return projectiles.Count; } }
        public List<AbstractProjectile> projectiles = new List<AbstractProjectile>();
        private GModel caleoPModel, noxPModel, vitreusPModel, teraPModel;

        /// <summary>
        /// Only increases, once per AddProjectile call; Reset does not restart it, and explosions
        /// from CreateExplosionProjectile get no ID here.
        /// </summary>
        private int currentProjectileID = 0;

        public ProjectileManager(LevelManager lm)
        {
            levelManager = lm;
            currentProjectileID = 0;
        }

        public void LoadAssets()
        {
            // Wrapped in a copy so the colour and emissive changes below stay off the model
            // GetModel hands out; the other types use the returned model directly.
            caleoPModel = new GModel(Game1.graphics.GetModel(@"Game\Projectile\fireball"));
            caleoPModel.MaterialColors = new Vector3[] { new Vector3(4, 4, .5f), new Vector3(4, 4, .5f) };
            caleoPModel.Emissive = 4;
            noxPModel = Game1.graphics.GetModel(@"Game\Projectile\fireball");
            vitreusPModel = Game1.graphics.GetModel(@"Game\Projectile\icecrystal");
            teraPModel = Game1.graphics.GetModel(@"Game\Projectile\icecrystal");
        }

        /// <summary>
        /// Walks backwards because RemoveProjectile takes each entry out of the list being walked.
        /// </summary>
        public void Reset()
        {
            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                AbstractProjectile p = projectiles[i];
                RemoveProjectile(p);
            }
        }

        /// <summary>
        /// Passes zero for parentAugmentTimes.
        /// </summary>
        public AbstractProjectile AddProjectile(ProjectileType p, Vector2 position, Vector2 direction, Microsoft.Xna.Framework.PlayerIndex owner, int team)
        {
            return AddProjectile(p, position, direction, owner, team, 0);
        }

        public AbstractProjectile AddProjectile(ProjectileType p, Vector2 position, Vector2 direction, Microsoft.Xna.Framework.PlayerIndex owner, int team, int parentAugmentTimes)
        {
            AbstractProjectile newProjectile = null;
            switch (p)
            {
                case ProjectileType.Caleo:
                    newProjectile = new CaleoProjectile(this, caleoPModel, position, direction);
                    newProjectile.setPlayer(owner);
                    break;
                case ProjectileType.Nox:
                    newProjectile = new NoxProjectile(this, noxPModel, position, direction);
                    newProjectile.setPlayer(owner);
                    break;
                case ProjectileType.Vitreus:
                    newProjectile = new VitreusProjectile(this, vitreusPModel, position, direction, parentAugmentTimes);
                    newProjectile.setPlayer(owner);
                    break;
                case ProjectileType.Tera:
                    newProjectile = new TeraProjectile(this, vitreusPModel, position, direction, parentAugmentTimes);
                    newProjectile.setPlayer(owner);
                    break;
                case ProjectileType.Explosion:
                    newProjectile = new ExplosionProjectile(this, null, position, direction, ExplosionType.Fire);
                    newProjectile.setPlayer(owner);
                    break;
            }
            newProjectile.setTeam(team);
            // The collider is made after the team is set, and its velocity is direction times the
            // projectile's speed, so direction (1, 0) with speed 5 gives (5, 0) and a longer
            // direction moves it faster.
            newProjectile.collider = levelManager.physicsManager.GenerateProjectileCollider(newProjectile);
            newProjectile.collider.Velocity = direction * newProjectile.CurrentSpeed; // Multiply velocity times speed
            newProjectile.collider.Position = position;
            newProjectile.projectileID = currentProjectileID;
            currentProjectileID++;
            // The light is registered with the renderer as the projectile enters the list.
            projectiles.Add(newProjectile);
            Game1.graphics.AddDynamicLight(newProjectile.Light);
            return newProjectile;
        }

        /// <summary>
        /// Die runs before the collider is destroyed and the entry removed; Reset, Update and
        /// HandleCollision all rely on this single path.
        /// </summary>
        public void RemoveProjectile(AbstractProjectile projectile)
        {
            projectile.Die();
            levelManager.physicsManager.DestroyCollider(projectile.collider);
            projectiles.Remove(projectile);
        }

        public void RemoveProjectile(int index)
        {
            RemoveProjectile(projectiles[index]);
        }

        /// <summary>
        /// Adds a stationary explosion owned by the given player, plays the sound for its type and
        /// shakes the camera for 400 ms; unlike AddProjectile it sets no team, ID or light here.
        /// </summary>
        public void CreateExplosionProjectile(PlayerIndex player, ExplosionType explosionType, Vector2 position)
        {
            ExplosionProjectile p = new ExplosionProjectile(this, null, position, Vector2.Zero, explosionType);
            p.playerIndex = player;
            p.collider = levelManager.physicsManager.GenerateProjectileCollider(p);
            p.collider.Position = position;
            projectiles.Add(p);
            switch (explosionType)
            {
                case ExplosionType.Fire:
                    Talmevik.MusicManager.PlaySound("Explosion_Fire");
                    break;
                case ExplosionType.Ice:
                    Talmevik.MusicManager.PlaySound("Explosion_Ice");
                    break;
                case ExplosionType.Shadow:
                    Talmevik.MusicManager.PlaySound("Explosion_Shadow");
                    break;
                case ExplosionType.Lightning:
                    Talmevik.MusicManager.PlaySound("Explosion_Electric");
                    break;

            }
            levelManager.cameraManager.Shake(1.5f, new TimeSpan(0, 0, 0, 0, 400));
        }

        /// <summary>
        /// Resolves a hit between two projectiles: two explosions ignore each other, two live
        /// projectiles both explode at a shared point, and a live projectile hitting an explosion
        /// explodes where it is.
        /// </summary>
        public void HandleCollision(AbstractProjectile a, AbstractProjectile b)
        {
            bool aExploded = (a is ExplosionProjectile);
            bool bExploded = (b is ExplosionProjectile);

            // If both have exploded already, just ignore their
            // interaction
            if (aExploded && bExploded)
                return;

            // If both weren't exploding beforehand, we'll blend their
            // explosion together
            if (!aExploded && !bExploded)
            {
                // Midpoint of the two colliders; projectiles at (0, 0) and (4, 2) explode together
                // at (2, 1), one explosion for each owner and type.
                Vector2 explosionPoint = new Microsoft.Xna.Framework.Vector2((a.collider.Position.X + b.collider.Position.X) / 2, (a.collider.Position.Y + b.collider.Position.Y) / 2);
                CreateExplosionProjectile(a.playerIndex, GetExplosionType(a), explosionPoint);
                CreateExplosionProjectile(b.playerIndex, GetExplosionType(b), explosionPoint);
                RemoveProjectile(a);
                RemoveProjectile(b);
                return;
            }

            // Otherwise, the explosion will be triggered normally
            if (!aExploded)
            {
                // Exactly one side is an explosion here; the live one is replaced by an explosion
                // at its own position and the explosion is left alone.
                CreateExplosionProjectile(a.playerIndex, GetExplosionType(a), a.collider.Position);
                RemoveProjectile(a);
            }
            else if (!bExploded)
            {
                CreateExplosionProjectile(b.playerIndex, GetExplosionType(b), b.collider.Position);
                RemoveProjectile(b);
            }
        }

        /// <summary>
        /// Nox gives Shadow, Caleo Fire and Vitreus Ice; any other type, Tera and Explosion
        /// included, gives Lightning.
        /// </summary>
        public ExplosionType GetExplosionType(AbstractProjectile projectile)
        {
            if (projectile is NoxProjectile)
                return ExplosionType.Shadow;
            if (projectile is CaleoProjectile)
                return ExplosionType.Fire;
            if (projectile is VitreusProjectile)
                return ExplosionType.Ice;

            return ExplosionType.Lightning;
        }

        /// <summary>
        /// Iterates from the end so removing index i leaves the unvisited lower entries in place;
        /// explosions appended during the loop land past i and are first updated next frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            int updateID = Talmevik.FpsCounter.StartProfile(new Color(.7f, .7f, 1), "Update Projectiles", Talmevik.ProfileType.UPDATE);
            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                AbstractProjectile p = projectiles[i];
                p.Update(gameTime);
                if ((p is ExplosionProjectile))
                {
                    if (((ExplosionProjectile)p).IsDead)
                        RemoveProjectile(i);
                }
                else if (levelManager.LevelRoundState == LevelManager.RoundState.Ended)
                {
                    CreateExplosionProjectile(PlayerIndex.One, GetExplosionType(p), p.collider.Position);
                    RemoveProjectile(i);
                }
            }
            Talmevik.FpsCounter.EndProfile(updateID);
        }

        /// <summary>
        /// Explosions are left out of drawing here.
        /// </summary>
        public void Draw(bool deferred)
        {
            foreach (AbstractProjectile p in projectiles)
            {
                if (!(p is ExplosionProjectile))
                    p.Draw(deferred);
            }
        }
    }
}
