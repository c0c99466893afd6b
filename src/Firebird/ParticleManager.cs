/*
 * Loads every particle effect once and keeps a small pool of copies for each effect type. It
 * updates and draws all of them each frame through one sprite-batch renderer. The static
 * constructor sizes the pool table, loads each type, and enlarges the explosion emitters by a
 * configured radius. It then loads the renderer's content. A trigger picks a random copy from a
 * type's pool, so several instances of one effect can play at once. World-space triggers are
 * projected through the camera first, while UI triggers use their position as given.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using ProjectMercury.Renderers;
using Talmevik;

namespace Firebird {
    static class ParticleManager {
        /*--STATIC CONSTRUCTOR--*/
        static ParticleManager() {
            // There is one slot per ParticleType. Update and Draw walk every slot, so all
            // seventeen must be filled by LoadParticle before either runs, or the foreach meets a
            // null pool.
            effects = new ParticleEffect[17][];
            render = new SpriteBatchRenderer();
            render.GraphicsDeviceService = Game1.graphicsDeviceManager;
            render.Transformation = Matrix.Identity;
            LoadContent();
        }

        /*--STATIC METHODS--*/
        private static void LoadContent() {
            // Trails, shields and similar effects get five copies so that overlapping triggers can
            // play separately. Explosions, select effects and the health effect get a single copy,
            // which every trigger reuses.
            int bufferAmount = 5;
            LoadParticle(ParticleType.IceTrail, "Game\\ParticleEffects\\iceTrail", bufferAmount);
            LoadParticle(ParticleType.FireTrail, "Game\\ParticleEffects\\fireTrail", bufferAmount);
            LoadParticle(ParticleType.ShadowTrail, "Game\\ParticleEffects\\shadowTrail", bufferAmount);
            LoadParticle(ParticleType.NoxShield, "Game\\ParticleEffects\\noxShield", bufferAmount);
            LoadParticle(ParticleType.CaleoShield, "Game\\ParticleEffects\\caleoShield", bufferAmount);
            LoadParticle(ParticleType.VitreusShield, "Game\\ParticleEffects\\vitShield", bufferAmount);
            LoadParticle(ParticleType.YellowWhiteStars, "Game\\ParticleEffects\\yellowWhiteStars", bufferAmount);
            LoadParticle(ParticleType.SmokePoof, "Game\\ParticleEffects\\smokePoof", bufferAmount);
            LoadParticle(ParticleType.TeraSpecial, "Game\\ParticleEffects\\teraSpecial", bufferAmount);

            LoadParticle(ParticleType.FieryExplosion, "Game\\ParticleEffects\\fireExplosion", 1);
            LoadParticle(ParticleType.IcyExplosion, "Game\\ParticleEffects\\icyExplosion", 1);
            LoadParticle(ParticleType.ShadowExplosion, "Game\\ParticleEffects\\shadowExplosion", 1);

            LoadParticle(ParticleType.NoxSelect, "Game\\ParticleEffects\\noxSelect", 1);
            LoadParticle(ParticleType.CaleoSelect, "Game\\ParticleEffects\\caleoSelect", 1);
            LoadParticle(ParticleType.VitSelect, "Game\\ParticleEffects\\vitSelect", 1);

            LoadParticle(ParticleType.ElectricExplosion, "Game\\ParticleEffects\\electricExplosion", 1);

            LoadParticle(ParticleType.PlayerHealthDecrease, "Game\\ParticleEffects\\playerHealthDecrease", 1);

            // The config value is halved here, and ScaleExplosionRadius then multiplies it by 1.5.
            // Release scales therefore grow by 0.75 times the configured radius, so a value of 40
            // gives a factor of 30.
            float explosionRadius = Config.GetValue("ExplosionRadius") / 2f;
            ScaleExplosionRadius(effects[(int)ParticleType.FieryExplosion][0], explosionRadius);
            ScaleExplosionRadius(effects[(int)ParticleType.IcyExplosion][0], explosionRadius);
            ScaleExplosionRadius(effects[(int)ParticleType.ShadowExplosion][0], explosionRadius);
            ScaleExplosionRadius(effects[(int)ParticleType.ElectricExplosion][0], explosionRadius);

            render.LoadContent(Game1.content);
        }

        private static void LoadParticle(ParticleType type, string filePath, int bufferAmount) {
            effects[(int)type] = new ParticleEffect[bufferAmount];
            // Slot 0 holds the loaded asset, and slots 1 onward are deep copies of it.
            effects[(int)type][0] = Game1.content.Load<ParticleEffect>(filePath);

            for (int i = 0; i < 2; i++) {
                for (int j = 1; j < bufferAmount; j++) {
                    effects[(int)type][j] = effects[(int)type][0].DeepCopy();
                }

                // Every copy, slot 0 included, gets its emitter textures loaded and is
                // initialised.
                foreach (ParticleEffect effect in effects[(int)type]) {
                    InitializeEffect(effect);
                }
            }
        }

        private static void InitializeEffect(ParticleEffect effect) {
            foreach (ProjectMercury.Emitters.AbstractEmitter emitter in effect.Emitters) {
                // Emitters without a texture path keep their current texture. The path is resolved
                // under the ParticleTextures folder.
                if (emitter.ParticleTextureAssetPath != null) {
                    emitter.ParticleTexture = Game1.content.Load<Texture2D>("Game\\ParticleEffects\\ParticleTextures\\" + emitter.ParticleTextureAssetPath);
                }
                // The Initialised check means running this again on the same effect does not
                // re-initialise its emitters.
                if (!emitter.Initialised) {
                    emitter.Initialise();
                }
            }
        }

        /*--METHODS--*/
        public static void Update(GameTime gameTime) {
            // While X is held on the first gamepad, particle updates are skipped for the frame.
            // Draw checks the same button.
            if (GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed) {
                return;
            }

            int profileIndex = FpsCounter.StartProfile(new Color(0.7f, 1.0f, 0.7f), "Update Particles", ProfileType.UPDATE);
            for (int i = 0; i < effects.Length; i++) {
                foreach (ParticleEffect effect in effects[i]) {
                    effect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                }    
            }
            FpsCounter.EndProfile(profileIndex);
        }

        public static void Draw() {
            if (GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed) {
                return;
            }
            int profileIndex = FpsCounter.StartProfile(new Color(0.2f, 1.0f, 0.2f), "Draw Particles", ProfileType.DRAW);

            Matrix iden = Matrix.Identity;
            Vector3 pos = cameraManager != null ? cameraManager.Position : Vector3.Zero;
            for (int i = 0; i < effects.Length; i++) {
                foreach (ParticleEffect effect in effects[i]) {
                    render.RenderEffect(effect, ref iden, ref iden, ref iden, ref pos);
                }
            }
            FpsCounter.EndProfile(profileIndex);
        }

        public static void triggerEffect(ParticleType type, Vector2 position) {
            triggerEffect(type, new Vector3(position, 0f));
        }

        public static void triggerUIEffect(ParticleType type, Vector3 position) {
            // Random.Next with the pool length picks any copy from index 0 up to length minus 1.
            // With five copies, the index falls between 0 and 4.
            effects[(int)type][Game1.random.Next(effects[(int)type].Length)].Trigger(ref position);
        }

        public static void triggerEffect(ParticleType type, Vector3 position) {
            // On the Reach profile the call triggers nothing.
            if(Game1.graphics.Device.GraphicsProfile != GraphicsProfile.Reach) {
                if (cameraManager != null) {
                    // Overwrites the local position with the camera's projected result before
                    // triggering.
                    cameraManager.Project(position, out position);
                }
                effects[(int)type][Game1.random.Next(effects[(int)type].Length)].Trigger(ref position);
            }
        }

        private static void ScaleExplosionRadius(ParticleEffect effect, float explosionRadius) {
            explosionRadius *= 1.5f;
            foreach (ProjectMercury.Emitters.AbstractEmitter emitter in effect.Emitters) {
                // Both ends of the release-scale range are multiplied, so the spread between them
                // grows by the same factor.
                emitter.ReleaseScale = new ProjectMercury.Range(emitter.ReleaseScale.Minimum * explosionRadius, emitter.ReleaseScale.Maximum * explosionRadius);
            }
        }

        /*--MEMBER VARIABLES--*/
        private static SpriteBatchRenderer render;
        private static ParticleEffect[][] effects;

        /// <summary>
        /// This is set from outside. While it is null, triggers skip projection and Draw passes the
        /// origin as the camera position.
        /// </summary>
        public static CameraManager cameraManager;
    }
}
