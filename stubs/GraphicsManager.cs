// Stand-in for the game's deferred 3D renderer (GraphicsManager, HiDefGraphicsManager): blank placeholder models drawn as flat-coloured boxes, scene settings kept, no lights or shading.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IndependentResolutionRendering;
using SkinnedModel;

namespace Firebird
{
    /// <summary>
    /// Sets up the back buffer, hands out placeholder models and draws them as plain boxes through
    /// the camera it is given. Fog and background settings are kept but not shaded; lights are not kept.
    /// </summary>
    public class GraphicsManager
    {
        /// <summary>
        /// Frames in a placeholder model's clip, at ClipFramesPerSecond.
        /// </summary>
        public const int ClipFrames = 600;
        const float ClipFramesPerSecond = 30f;

        class Placeholder
        {
            public Vector3 Min, Max;
        }

        protected GraphicsDeviceManager deviceManager;
        protected ContentManager content;

        Dictionary<string, GModel> models = new Dictionary<string, GModel>();
        Matrix[][] transformCache;
        Texture2D sky;

        BasicEffect effect;
        SpriteBatch spriteBatch;
        Matrix view = Matrix.Identity, projection = Matrix.Identity;
        bool colourPass;

        /// <summary>
        /// Makes the manager for a device manager; models and textures load through content.
        /// </summary>
        public GraphicsManager(GraphicsDeviceManager deviceManager, ContentManager content)
        {
            this.deviceManager = deviceManager;
            this.content = content;
        }

        /// <summary>
        /// The graphics device.
        /// </summary>
        public GraphicsDevice Device
        {
            get { return deviceManager.GraphicsDevice; }
        }

        /// <summary>
        /// True when the device runs the HiDef profile.
        /// </summary>
        public bool IsHiDef
        {
            get { return Device.GraphicsProfile == GraphicsProfile.HiDef; }
        }

        /// <summary>
        /// Ambient light colour of the scene.
        /// </summary>
        public Color Ambient { get; set; }

        /// <summary>
        /// Colour the scene is cleared to.
        /// </summary>
        public Vector3 OuterBackgroundColor { get; set; }

        /// <summary>
        /// Inner background colour; X below zero means none.
        /// </summary>
        public Vector3 InnerBackgroundColor { get; set; }

        /// <summary>
        /// Whether the scene is fogged.
        /// </summary>
        public bool EnableFog { get; set; }

        /// <summary>
        /// Where fog begins.
        /// </summary>
        public float FogBegin { get; set; }

        /// <summary>
        /// Where fog is full.
        /// </summary>
        public float FogEnd { get; set; }

        /// <summary>
        /// Sets the back buffer to width by height, with the game's virtual screen scaled into it.
        /// </summary>
        public void LoadGraphics(int width, int height)
        {
            Resolution.Init(deviceManager);
            Resolution.SetVirtualResolution(Game1.ScreenWidth, Game1.ScreenHeight);
            Resolution.SetResolution(width, height, false);

            effect = new BasicEffect(Device);
            effect.VertexColorEnabled = true;
            spriteBatch = new SpriteBatch(Device);
            OuterBackgroundColor = new Vector3(0.5f);
            InnerBackgroundColor = new Vector3(-1f, 0f, 0f);
        }

        /// <summary>
        /// The model of a mesh name. A name ending in "mesh" is a character, a box of the player's
        /// size with a one-bone skeleton and a clip of ClipFrames frames; one ending in "shield"
        /// is a shield; any other is a small box (a projectile).
        /// </summary>
        public GModel GetModel(string meshName)
        {
            return GetModel(meshName, null);
        }

        /// <summary>
        /// The model of a mesh name with a texture name.
        /// </summary>
        public GModel GetModel(string meshName, string textureName)
        {
            string key = meshName + "|" + textureName;
            GModel gmodel;
            if (!models.TryGetValue(key, out gmodel))
            {
                bool character = meshName.EndsWith("mesh");
                if (character)
                    gmodel = MakeModel(meshName, new Vector3(-60f, 0f, -60f), new Vector3(60f, 320f, 60f), true);
                else if (meshName.EndsWith("shield"))
                    gmodel = MakeModel(meshName, new Vector3(-85f), new Vector3(85f), false);
                else
                    gmodel = MakeModel(meshName, new Vector3(-0.25f), new Vector3(0.25f), false);
                gmodel.TexturePath = textureName;
                models.Add(key, gmodel);
            }
            return gmodel;
        }

        /// <summary>
        /// The model of a level piece: a box sized by a "_WxH" ending of the name (as the shipped
        /// levels name their pieces), else a unit box; the same names give the same model. It has a
        /// skeleton when a skeleton name is given.
        /// </summary>
        public GModel GetModel(ContentManager mapContent, string modelName, string modelName3, string skeletonName3)
        {
            string key = modelName + "|" + modelName3 + "|" + skeletonName3;
            GModel gmodel;
            if (!models.TryGetValue(key, out gmodel))
            {
                Vector3 half = new Vector3(0.5f);
                string[] size = modelName.Substring(modelName.LastIndexOf('_') + 1).Split('x');
                float w, h;
                if (size.Length == 2 && float.TryParse(size[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out w)
                    && float.TryParse(size[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out h))
                    half = new Vector3(w / 2, h / 2, 1f);
                gmodel = MakeModel(modelName, -half, half, skeletonName3 != null);
                models.Add(key, gmodel);
            }
            return gmodel;
        }

        /// <summary>
        /// Placeholder models need no refresh between levels.
        /// </summary>
        public void RefreshModelList()
        {
        }

        /// <summary>
        /// Lights are not shaded, so none is kept.
        /// </summary>
        public void AddSceneLight(Light light)
        {
        }

        /// <summary>
        /// Lights are not shaded, so none is kept.
        /// </summary>
        public void AddDynamicLight(Light light)
        {
        }

        /// <summary>
        /// Lights are not shaded, so none is kept.
        /// </summary>
        public void RemoveLight(Light light)
        {
        }

        /// <summary>
        /// Lights are not shaded, so none is kept.
        /// </summary>
        public void RemoveAllLights()
        {
        }

        /// <summary>
        /// Loads the sky drawn behind the scene, or drops it when name is null.
        /// </summary>
        public void LoadSkyTexture(string name)
        {
            sky = name != null ? content.Load<Texture2D>(name) : null;
        }

        /// <summary>
        /// Keeps the world transforms of the platforms of each model, by model index.
        /// </summary>
        public void LoadTransformCache(Matrix[][] transforms)
        {
            transformCache = transforms;
        }

        /// <summary>
        /// No shadow map is kept.
        /// </summary>
        public void StartShadow()
        {
        }

        /// <summary>
        /// No shadow map is kept.
        /// </summary>
        public void StopShadow()
        {
        }

        /// <summary>
        /// Begins a frame of the scene seen by camera: clears the whole screen to the background
        /// colour and draws the sky.
        /// </summary>
        public void StartDrawing(GameTime gameTime, CameraManager camera)
        {
            Resolution.FullViewport();
            Device.Clear(new Color(OuterBackgroundColor));
            if (sky != null)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(sky, Device.Viewport.Bounds, Color.White);
                spriteBatch.End();
            }
            view = camera.View;
            projection = camera.Projection;
            colourPass = false;
        }

        /// <summary>
        /// Begins drawing characters into target, seen by camera, within viewport.
        /// </summary>
        public void StartDrawingCharacters(GameTime gameTime, CameraManager camera, RenderTarget2D target, Viewport viewport)
        {
            Device.SetRenderTarget(target);
            Device.Viewport = new Viewport(viewport.X, viewport.Y,
                Math.Min(viewport.Width, target.Width), Math.Min(viewport.Height, target.Height));
            Device.Clear(Color.Transparent);
            view = camera.View;
            projection = camera.Projection;
            colourPass = false;
        }

        /// <summary>
        /// Ends the geometry pass; models drawn from here on are seen.
        /// </summary>
        public void StopDeferredStartLighting()
        {
            colourPass = true;
        }

        /// <summary>
        /// Ends the scene's frame.
        /// </summary>
        public void StopDrawing()
        {
            colourPass = false;
        }

        /// <summary>
        /// Ends drawing into a portrait target and draws to the screen again.
        /// </summary>
        public void FinalizePortrait(RenderTarget2D target)
        {
            colourPass = false;
            Device.SetRenderTarget(null);
        }

        /// <summary>
        /// Draws a model at position, turned by rotation, scaled.
        /// </summary>
        public void DrawModel(GModel gmodel, Vector3 position, Quaternion rotation, float scale)
        {
            DrawModel(gmodel, position, rotation, scale, null);
        }

        /// <summary>
        /// Draws a model at position, turned by rotation, scaled, its root bone posed by the
        /// skin transforms when given.
        /// </summary>
        public void DrawModel(GModel gmodel, Vector3 position, Quaternion rotation, float scale, Matrix[] skinTransforms)
        {
            if (!colourPass)
                return;
            Matrix world = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(position);
            if (skinTransforms != null && skinTransforms.Length > 0)
                world = skinTransforms[0] * world;
            DrawBox(gmodel, world);
        }

        /// <summary>
        /// Draws a model once for each cached transform of model index.
        /// </summary>
        public void DrawInstancedPlatformsCached(GModel gmodel, int index, int count)
        {
            if (!colourPass)
                return;
            foreach (Matrix world in transformCache[index])
                DrawBox(gmodel, world);
        }

        /// <summary>
        /// Draws a shield as a ring of the shield model's size around position.
        /// </summary>
        public void DrawShield(GModel gmodel, Vector3 position, float scale)
        {
            Placeholder shape = (Placeholder)gmodel.model.Tag;
            DrawCircle(shape.Max.X * scale, position, new Color(120, 200, 255));
        }

        /// <summary>
        /// Draws the outline of a box's front face, moved by offset.
        /// </summary>
        public void DrawBoundingBox(BoundingBox box, Vector3 offset)
        {
            Vector3 a = new Vector3(box.Min.X, box.Min.Y, 0f) + offset;
            Vector3 b = new Vector3(box.Max.X, box.Min.Y, 0f) + offset;
            Vector3 c = new Vector3(box.Max.X, box.Max.Y, 0f) + offset;
            Vector3 d = new Vector3(box.Min.X, box.Max.Y, 0f) + offset;
            DrawLines(new[] { a, b, c, d, a }, Color.White);
        }

        /// <summary>
        /// Draws the outline of a sphere around center.
        /// </summary>
        public void DrawBoundingSphere(float radius, Vector3 center)
        {
            DrawCircle(radius, center, Color.OrangeRed);
        }

        /// <summary>
        /// Fills the bottom part of each cooldown target, of the proportion (0 to 1) of its height,
        /// in white; the rest is transparent.
        /// </summary>
        public void RenderAugmentCooldowns(RenderTarget2D[] targets, float[] proportions)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                Color[] fill = new Color[targets[i].Width * targets[i].Height];
                int rows = (int)(MathHelper.Clamp(proportions[i], 0f, 1f) * targets[i].Height);
                for (int p = fill.Length - rows * targets[i].Width; p < fill.Length; p++)
                    fill[p] = Color.White;
                targets[i].SetData(fill);
            }
        }

        GModel MakeModel(string name, Vector3 min, Vector3 max, bool skinned)
        {
            ModelBone bone = new ModelBone();
            bone.Index = 0;
            bone.Name = "root";
            bone.Transform = Matrix.Identity;
            ModelMesh mesh = new ModelMesh(Device, new List<ModelMeshPart> { new ModelMeshPart() });
            mesh.Name = name;
            mesh.ParentBone = bone;
            mesh.BoundingSphere = BoundingSphere.CreateFromBoundingBox(new BoundingBox(min, max));
            bone.AddMesh(mesh);

            Placeholder shape = new Placeholder();
            shape.Min = min;
            shape.Max = max;

            GModel gmodel = new GModel();
            gmodel.model = new Model(Device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            gmodel.model.Tag = shape;
            gmodel.skinningData = skinned ? MakeSkinningData() : null;
            return gmodel;
        }

        // One bone with a clip of ClipFrames frames in which it stays still.
        static SkinningData MakeSkinningData()
        {
            List<Keyframe> keyframes = new List<Keyframe>();
            for (int i = 0; i < ClipFrames; i++)
                keyframes.Add(new Keyframe(0, TimeSpan.FromSeconds(i / ClipFramesPerSecond), Matrix.Identity));
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            clips.Add("Take 001", new AnimationClip(TimeSpan.FromSeconds(ClipFrames / ClipFramesPerSecond), keyframes));
            return new SkinningData(clips, new List<Matrix> { Matrix.Identity }, new List<Matrix> { Matrix.Identity }, new List<int> { -1 });
        }

        void DrawBox(GModel gmodel, Matrix world)
        {
            Placeholder shape = (Placeholder)gmodel.model.Tag;
            VertexPositionColor[] corners = new VertexPositionColor[8];
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? shape.Min.X : shape.Max.X,
                    (i & 2) == 0 ? shape.Min.Y : shape.Max.Y, (i & 4) == 0 ? shape.Min.Z : shape.Max.Z);
                corners[i] = new VertexPositionColor(corner, Color.LightGray);
            }
            short[] faces = { 0, 1, 3, 0, 3, 2, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4,
                              2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 3, 7, 1, 7, 5 };
            ApplyEffect(world);
            Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, corners, 0, 8, faces, 0, 12);
        }

        void DrawCircle(float radius, Vector3 center, Color color)
        {
            Vector3[] points = new Vector3[33];
            for (int i = 0; i < points.Length; i++)
            {
                float angle = i * MathHelper.TwoPi / (points.Length - 1);
                points[i] = center + new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f) * radius;
            }
            DrawLines(points, color);
        }

        void DrawLines(Vector3[] points, Color color)
        {
            VertexPositionColor[] vertices = new VertexPositionColor[points.Length];
            for (int i = 0; i < points.Length; i++)
                vertices[i] = new VertexPositionColor(points[i], color);
            ApplyEffect(Matrix.Identity);
            Device.DrawUserPrimitives(PrimitiveType.LineStrip, vertices, 0, vertices.Length - 1);
        }

        void ApplyEffect(Matrix world)
        {
            Device.BlendState = BlendState.NonPremultiplied;
            Device.DepthStencilState = DepthStencilState.None;
            Device.RasterizerState = RasterizerState.CullNone;
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.CurrentTechnique.Passes[0].Apply();
        }
    }

    /// <summary>
    /// The graphics manager for the HiDef profile.
    /// </summary>
    public class HiDefGraphicsManager : GraphicsManager
    {
        /// <summary>
        /// Asks the device manager for the HiDef profile.
        /// </summary>
        public HiDefGraphicsManager(GraphicsDeviceManager deviceManager, ContentManager content)
            : base(deviceManager, content)
        {
            deviceManager.GraphicsProfile = GraphicsProfile.HiDef;
        }
    }
}
