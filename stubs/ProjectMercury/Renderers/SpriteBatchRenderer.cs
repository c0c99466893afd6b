// Stand-in for ProjectMercury.Renderers.SpriteBatchRenderer: draws effects' particles with a SpriteBatch.
namespace ProjectMercury.Renderers
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using ProjectMercury.Emitters;

    /// <summary>
    /// Draws the live particles of an effect as textured sprites in screen space.
    /// </summary>
    public class SpriteBatchRenderer
    {
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Gives the graphics device the renderer draws on.
        /// </summary>
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        /// <summary>
        /// Transform applied to particle positions when drawing.
        /// </summary>
        public Matrix Transformation { get; set; }

        /// <summary>
        /// Makes the sprite batch on the device of GraphicsDeviceService.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
        }

        /// <summary>
        /// Draws the effect's particles; positions are screen positions, moved by world and Transformation.
        /// </summary>
        public void RenderEffect(ParticleEffect effect, ref Matrix world, ref Matrix view, ref Matrix projection, ref Vector3 cameraPosition)
        {
            Matrix transform = world * Transformation;
            foreach (AbstractEmitter emitter in effect.Emitters)
            {
                if (emitter.ActiveCount == 0 || emitter.ParticleTexture == null)
                {
                    continue;
                }
                Texture2D texture = emitter.ParticleTexture;
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                                  null, null, null, null, transform);
                for (int i = 0; i < emitter.ActiveCount; i++)
                {
                    spriteBatch.Draw(texture, emitter.Positions[i], null, new Color(emitter.ReleaseColour) * emitter.ReleaseOpacity,
                                     0f, origin, emitter.Sizes[i] / texture.Width, SpriteEffects.None, 0f);
                }
                spriteBatch.End();
            }
        }
    }
}
