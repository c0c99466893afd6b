/*
 * Loads a binary level file into platforms, lights, spawn points, camera depth and map bounds,
 * then hands out spawn positions and draws the level. LoadLevel reads a version number and calls
 * version-specific readers in the fixed order the file is laid out in, so each reader must consume
 * exactly the bytes its version wrote. After loading, it builds a priority-ordered spawn sequence.
 * On HiDef it also caches the draw transforms of static platforms, grouped by model. Draw then
 * instances those cached groups and draws Mercy or Destructible platforms one by one.
 * GetRandomSpawn consumes the spawn sequence from its front until ResetSpawnSequence rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Microsoft.Xna.Framework.Content;
using Talmevik;

namespace Firebird
{
    /// <summary>
    /// A candidate start position; points with a higher priority are placed earlier in the spawn
    /// sequence by ResetSpawnSequence.
    /// </summary>
    class SpawnPoint
    {
        public int priority;
        public Vector2 position;
        public SpawnPoint(int priority, Vector2 position)
        {
            this.position = position;
            this.priority = priority;
        }
    }

    class PlatformManager
    {
        /// <summary>
        /// Half-extents of the playable area: the map spans -MapSize to +MapSize on each axis,
        /// which the boundary walls and DrawMapRectangle both assume.
        /// </summary>
        public Vector2 MapSize { get; private set; }

        // holds all the elements (platforms) of the level
        public List<Platform> levelElements;
        public List<SpawnPoint> spawnPoints;

        /// <summary>
        /// Ordered spawn points for the current round, built by ResetSpawnSequence and consumed
        /// from the front by GetRandomSpawn.
        /// </summary>
        private List<SpawnPoint> spawnSequence = new List<SpawnPoint>();

        private LevelManager levelManager;

        /// <summary>
        /// Groups platforms that share a model. BuildInstanceData and Draw both keep a running
        /// index while walking this dictionary, and that index is how a model finds its slot in
        /// instanceTransforms.
        /// </summary>
        Dictionary<GModel, List<Platform>> platformsByModel;
        /// <summary>
        /// One array per model of cached draw transforms for platforms that are neither Mercy nor
        /// Destructible; instanceTransformsPerModel holds each array's length under the same index.
        /// </summary>
        Matrix[][] instanceTransforms;
        int[] instanceTransformsPerModel;
        /// <summary>
        /// Mercy or Destructible platforms, which are kept out of the transform cache and drawn
        /// individually.
        /// </summary>
        List<Platform> dynamicPlatforms;

        /// <summary>
        /// Created lazily by DrawMapRectangle and reset to null by LoadCameraInfo.
        /// </summary>
        SpriteBatch spriteBatch;
        Texture2D pixel;
        Rectangle mapRectangle;

        /// <summary>
        /// A separate content manager so that Unload releases only the models loaded for this
        /// level, not the game-wide Game1.content.
        /// </summary>
        ContentManager mapContent;

        public PlatformManager(LevelManager lm)
        {
            levelManager = lm;
            levelElements = new List<Platform>();
            spawnPoints = new List<SpawnPoint>();

            platformsByModel = new Dictionary<GModel, List<Platform>>();
            dynamicPlatforms = new List<Platform>();

            mapContent = new ContentManager(Game1.instance.Services);
            mapContent.RootDirectory = "Content";

            pixel = new Texture2D(Game1.graphics.Device, 1, 1);
            pixel.SetData(new[] { Color.White });
        }

        public void LoadLevel(string filename)
        {
            // With no filename, a random file from the LevelData folder is picked; if that folder
            // is empty, filename is still null when it reaches OpenStream.
            if (filename == null)
            {
                var files = Directory.GetFiles("LevelData");
                if (files.Length > 0)
                {
                    filename = files[Game1.random.Next(files.Length)];
                }
            }

            BinaryReader reader = new BinaryReader(TitleContainer.OpenStream(filename));
            try
            {
                // The version selects both the object layout and which optional fields each reader
                // expects, so a reader that skips or over-reads a field shifts every later read.
                int version = reader.ReadInt32();
                if (version >= 4)
                {
                    LoadMapObjects4(reader, version);
                }
                else if (version <= 3)
                {
                    LoadMapObjects3(reader, version);
                }

                // Camera info follows the objects in every version. After it, version 4 and later
                // store global lighting settings, while version 3 and earlier store an ambient
                // color plus a counted light list.
                LoadCameraInfo(reader, version);

                if (version >= 4)
                {
                    LoadGlobalLights(reader, version);
                }
                if (version <= 3)
                {
                    LoadLights3(reader, version);
                }
            }
            finally
            {
                // Runs even when a reader throws, so the stream is released on a rejected or
                // truncated file.
                reader.Close();
            }

            // Runs after all records are read so that the sequence covers every spawn point; it
            // also resets every platform.
            ResetSpawnSequence();

            // only build extra data if running with HiDef profile
            if (Game1.graphics.IsHiDef)
                BuildInstanceData();
        }

        /// <summary>
        /// Releases the models loaded through mapContent for this level.
        /// </summary>
        public void Unload()
        {
            mapContent.Unload();
        }

        // version 4 differs from version 3 in that the objects are not grouped by
        // platform or light, but among themselves instead.
        private void LoadMapObjects4(BinaryReader reader, int version)
        {
            // Each record starts with a type tag: 0 is a platform, 1 a light and 2 a spawn point.
            // An unknown tag reads nothing further, so its payload would be read as the next tag.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int type = reader.ReadInt32();
                switch (type)
                {
                    case 0:             // platform
                        LoadPlatform(reader, version);
                        break;
                    case 1:             // light
                        LoadLight(reader, version);
                        break;
                    case 2:             // spawnpoint
                        LoadSpawnPoint(reader, version);
                        break;
                }
            }
        }

        /// <summary>
        /// The spawn points come first as one counted block, then the platforms; lights are read
        /// later by LoadLights3.
        /// </summary>
        private void LoadMapObjects3(BinaryReader reader, int version)
        {
            int spawnPointCount = reader.ReadInt32();
            for (int i = 0; i < spawnPointCount; i++)
            {
                LoadSpawnPoint(reader, version);
            }

            int platformCount = reader.ReadInt32();
            for (int i = 0; i < platformCount; i++)
            {
                LoadPlatform(reader, version);
            }
        }

        /// <summary>
        /// Reads one platform record field by field in file order. It fetches a possibly shared
        /// model and builds the platform and its physics collider. The platform is then filed in
        /// both levelElements and platformsByModel.
        /// </summary>
        private void LoadPlatform(BinaryReader reader, int version)
        {
            // A leading string is read and discarded only to keep the stream aligned.
            reader.ReadString();

            // Flags are stored as name/value pairs. A duplicate name makes Dictionary.Add throw,
            // and every flag name used below must be present or the indexer throws
            // KeyNotFoundException.
            int flagCount = reader.ReadInt32();
            var flags = new Dictionary<string, float>();
            for (int i = 0; i < flagCount; i++)
            {
                string flag = reader.ReadString();
                float value = reader.ReadSingle();
                flags.Add(flag, value);
            }

            // retrieve the name of the geometry from the file
            string modelName2 = reader.ReadString();
            Vector3 drawOffset = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            Vector3 hitboxSize = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            float scale = reader.ReadSingle();
            
            Vector3 worldLocation = new Vector3(reader.ReadSingle(), reader.ReadSingle(),  reader.ReadSingle());

            Quaternion rotation = Quaternion.Identity;
            float rotationZ = 0f;
            // The rotation layout depends on the version: versions 4 and 5 store a raw quaternion,
            // while 6 and later store yaw, pitch and roll. Both then store a separate Z angle for
            // the collider. Older versions keep the identity rotation and 0.
            if (version == 4 || version == 5)
            {
                rotation = new Quaternion(
                    reader.ReadSingle(), reader.ReadSingle(), 
                    reader.ReadSingle(), reader.ReadSingle());
                rotationZ = reader.ReadSingle();
            }
            else if (version >= 6)
            {
                Vector3 rot = new Vector3(
                    reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                rotation = Quaternion.CreateFromYawPitchRoll(rot.X, rot.Y, rot.Z);
                rotationZ = reader.ReadSingle();
            }

            string modelName3 = null;
            string skeletonName3 = null;
            // Version 7 and later add an optional model name and skeleton name, each preceded by a
            // presence byte; a zero byte leaves the name null.
            if (version >= 7)
            {
                byte has3;

                has3 = reader.ReadByte();
                if (has3 != 0)
                {
                    modelName3 = reader.ReadString();
                }

                has3 = reader.ReadByte();
                if (has3 != 0)
                {
                    skeletonName3 = reader.ReadString();
                }
            }

            // determine if this is a new geometry piece, or one that was already created
            GModel geom = Game1.graphics.GetModel(mapContent, modelName2, modelName3, skeletonName3);

            // create a new platform
            Platform newPlatform = new Platform(geom, scale);

            // set the platform flags
            newPlatform.Icy = (flags["Icy"] != 0);
            newPlatform.PlayerCollidable = (flags["PlayerCollidable"] != 0);
            newPlatform.SpellCollidable = (flags["SpellCollidable"] != 0);
            newPlatform.OneSided = (flags["OneSided"] != 0);

            newPlatform.Respawns = (flags["Respawns"] != 0);
            // A single value acts as both switch and parameter: Respawns = 5 enables respawning
            // with interval 5, while 0 disables it.
            newPlatform.RespawnInterval = flags["Respawns"];
            newPlatform.Mercy = (flags["Mercy"] != 0);

            newPlatform.Destructible = (flags["Destructible"] != 0);
            // The cast truncates, so a Destructible value of 2.7 gives 2 hit points.
            newPlatform.HitPoints = (int)flags["Destructible"];

            newPlatform.Explodes = (flags["Explodes"] != 0);
            newPlatform.ExplosionRadius = flags["Explodes"];

            newPlatform.drawOffset = drawOffset;
            // Only Z goes into Depth; X and Y position the 2D physics collider below.
            newPlatform.Depth = worldLocation.Z;
            // set physics data
            newPlatform.Collider = levelManager.physicsManager.GeneratePlatformCollider(
                newPlatform, hitboxSize.X, hitboxSize.Y);
            newPlatform.Collider.Position = new Vector2(worldLocation.X, worldLocation.Y);
            newPlatform.ModelRotation = rotation;
            newPlatform.Collider.Rotation = rotationZ;
            // Called after position and both rotations are set, so the recalculated transform
            // reflects all of them.
            newPlatform.RecalculateWorldTransform();

            // add this platform to the level
            levelElements.Add(newPlatform);

            // Platforms that use the same model end up in one list, which later becomes one
            // instanced batch.
            if (!platformsByModel.ContainsKey(geom))
            {
                platformsByModel.Add(geom, new List<Platform>());
            }
            platformsByModel[geom].Add(newPlatform);
        }

        /// <summary>
        /// Clears all scene lights first, then reads the ambient color and a counted light list. A
        /// file that ends early is logged, and the level keeps whatever lights were read before
        /// that point.
        /// </summary>
        private void LoadLights3(BinaryReader reader, int version)
        {
            Game1.graphics.RemoveAllLights();

            try
            {
                // read in the ambient light color
                Game1.graphics.Ambient = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

                int lightCount = reader.ReadInt32();

                for (int i = 0; i < lightCount; i++)
                {
                    LoadLight(reader, version);
                }
            }
            catch (EndOfStreamException)
            {
                DebugLog.WriteLine("Warning: End of Stream in PlatformManager.LoadLights3");
            }

        }

        private void LoadGlobalLights(BinaryReader reader, int version)
        {
            // read in the ambient light color
            Game1.graphics.Ambient = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            // Version 8 adds the outer background color; earlier files get a mid grey of 0.5 on
            // each channel.
            if (version >= 8)
            {
                Game1.graphics.OuterBackgroundColor = new Vector3(
                    reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            else
            {
                Game1.graphics.OuterBackgroundColor = new Vector3(0.5f);
            }
            // Version 9 adds the inner background color and fog settings, and version 10 adds an
            // optional sky texture name. Null is passed to LoadSkyTexture whenever no sky is
            // stored.
            if (version >= 9)
            {
                Game1.graphics.InnerBackgroundColor = new Vector3(
                    reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                Game1.graphics.EnableFog = reader.ReadBoolean();
                Game1.graphics.FogBegin = reader.ReadSingle();
                Game1.graphics.FogEnd = reader.ReadSingle();

                if (version >= 10)
                {
                    bool hasSky = reader.ReadBoolean();
                    if (hasSky)
                    {
                        var skyName = reader.ReadString();
                        Game1.graphics.LoadSkyTexture(skyName);
                    }
                    else
                    {
                        Game1.graphics.LoadSkyTexture(null);
                    }
                }
                else
                {
                    Game1.graphics.LoadSkyTexture(null);
                }
            }
            else
            {
                // Files before version 9 get fog switched off, a fog range of 0 to 1 and this
                // fixed inner color.
                Game1.graphics.InnerBackgroundColor = new Vector3(-1f, 0f, 0f);
                Game1.graphics.EnableFog = false;
                Game1.graphics.FogBegin = 0f;
                Game1.graphics.FogEnd = 1f;
            }
        }

        /// <summary>
        /// A spawn record is an integer priority followed by X and Y.
        /// </summary>
        private void LoadSpawnPoint(BinaryReader reader, int version)
        {
            int priority = reader.ReadInt32();
            float posX = reader.ReadSingle(),
                  posY = reader.ReadSingle();
            spawnPoints.Add(new SpawnPoint(priority, new Vector2(posX, posY)));
        }

        private void LoadCameraInfo(BinaryReader reader, int version)
        {
            // Version 1 files store no camera depth, so 50 is used; the camera keeps its current X
            // and Y either way.
            float cameraZ = 50f;
            if (version >= 2)
            {
                cameraZ = reader.ReadSingle();
            }

            levelManager.cameraManager.Position = new Vector3(
                levelManager.cameraManager.Position.X,
                levelManager.cameraManager.Position.Y,
                cameraZ);
            
            // figure out map boundaries
            if (version >= 5)
            {
                // Map bounds exist only from version 5 onward; any older file throws here.
                this.MapSize = new Vector2(
                    reader.ReadSingle(), reader.ReadSingle());
            }
            else
            {
                throw new Exception("Map version is too old");
            }

            // Four walls, each 10 units thick, sit just outside the map. For example, MapSize (30,
            // 20) gives side walls centered at x = ±35 with height 40, and top and bottom walls at
            // y = ±25 with width 60.
            HardCodedSolidPlatform("" /* don't actually use the model */, 
                -this.MapSize.X - 5f, 0f, 10f, this.MapSize.Y * 2f);
            HardCodedSolidPlatform("",
                this.MapSize.X + 5f, 0f, 10f, this.MapSize.Y * 2f);
            HardCodedSolidPlatform("",
                0f, this.MapSize.Y + 5f, this.MapSize.X * 2f, 10f);
            HardCodedSolidPlatform("",
                0f, -this.MapSize.Y - 5f, this.MapSize.X * 2f, 10f);

            // Cleared so that DrawMapRectangle creates a fresh SpriteBatch on its next call.
            spriteBatch = null;
        }

        /// <summary>
        /// A light record is a type integer cast to LightType, three RGB bytes, an intensity and a
        /// 3D position; the light is added to the scene lights.
        /// </summary>
        private void LoadLight(BinaryReader reader, int version)
        {
            Light newLight = new Light();
            newLight.Type = (LightType)reader.ReadInt32();
            newLight.Color = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            newLight.Intensity = reader.ReadSingle();
            newLight.Location = new Vector3(
                reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            Game1.graphics.AddSceneLight(newLight);
        }

        /// <summary>
        /// For each model, collects the draw transforms of platforms that are neither Mercy nor
        /// Destructible into one array and moves the rest to dynamicPlatforms. The arrays go to the
        /// graphics manager by model index. Example: a model with 5 platforms, 2 of them
        /// Destructible, gets a 3-entry array and adds 2 platforms to dynamicPlatforms.
        /// </summary>
        private void BuildInstanceData()
        {
            instanceTransforms = new Matrix[platformsByModel.Count][];
            instanceTransformsPerModel = new int[platformsByModel.Count];

            int index = 0;

            foreach (List<Platform> platforms in platformsByModel.Values)
            {
                // count the platforms that will not have their transform changed at runtime
                int count = 0;
                foreach (Platform p in platforms)
                {
                    if (!p.Mercy && !p.Destructible)
                    {
                        count++;
                    }
                    else
                    {
                        // track these objects explicitly
                        dynamicPlatforms.Add(p);
                    }
                }

                Matrix[] transforms = new Matrix[count];
                instanceTransformsPerModel[index] = count;
                instanceTransforms[index++] = transforms;

                int arrayIndex = 0;
                // This second pass uses the same filter as the counting loop, so arrayIndex ends
                // exactly at count.
                for (int i = 0; i < platforms.Count; i++)
                {
                    if (!platforms[i].Mercy && !platforms[i].Destructible)
                    {
                        // calculate and save the world transform so that the draw is faster
                        transforms[arrayIndex++] = platforms[i].GetDrawTransform();
                    }
                }
            }

            // save the data to the graphics manager
            Game1.graphics.LoadTransformCache(instanceTransforms);
        }

        // used to create platforms that are part of the map structure
        private void HardCodedSolidPlatform(string modelName, float x, float y, float width, float height)
        {
            // An empty model name gives the platform no model, so it only contributes a collider.
            Platform plat = Platform.CreateSolidPlatform(
                (modelName != "") ? Game1.graphics.GetModel(modelName) : null);
            plat.Collider = levelManager.physicsManager.GeneratePlatformCollider(plat, width, height);
            plat.Collider.Position = new Vector2(x, y);
            // The boundary walls block both players and spells.
            plat.PlayerCollidable = true;
            plat.SpellCollidable = true;
            levelElements.Add(plat);
        }

        private void HardCodedIcyPlatform(string modelName, float x, float y, float width, float height)
        {
            // Same pattern as HardCodedSolidPlatform, except the collision flags are left as
            // CreateIcyPlatform sets them.
            Platform plat = Platform.CreateIcyPlatform(
                (modelName != "") ? Game1.graphics.GetModel(modelName) : null);
            plat.Collider = levelManager.physicsManager.GeneratePlatformCollider(plat, width, height);
            plat.Collider.Position = new Vector2(x, y);
            levelElements.Add(plat);
        }

        private void HardCodedOneSidedPlatform(string modelName, float x, float y, float width, float height)
        {
            // Same pattern again; the one-sided behaviour comes from CreateOneSidedPlatform.
            Platform plat = Platform.CreateOneSidedPlatform(
                (modelName != "") ? Game1.graphics.GetModel(modelName) : null);
            plat.Collider = levelManager.physicsManager.GeneratePlatformCollider(plat, width, height);
            plat.Collider.Position = new Vector2(x, y);
            levelElements.Add(plat);
        }

        /// <summary>
        /// Orders every spawn point by descending priority and picks randomly among ties. Example:
        /// priorities 3, 1, 3 give the two 3s first in random order, then the 1. It also resets
        /// every platform in the level.
        /// </summary>
        public void ResetSpawnSequence()
        {
            this.spawnSequence.Clear();
            List<SpawnPoint> SpawnBuffer = new List<SpawnPoint>();

            foreach (SpawnPoint p in this.spawnPoints)
            {
                SpawnBuffer.Add(p);
            }

            while(SpawnBuffer.Count > 0)
            {
                List<SpawnPoint> highestSpawns = new List<SpawnPoint>();
                for (int i = 0; i < SpawnBuffer.Count; i++)
                {
                    // Finding a higher priority discards the group gathered so far, and an equal
                    // priority joins it, so only the current maximum remains.
                    if (highestSpawns.Count > 0 && highestSpawns[0].priority < SpawnBuffer[i].priority)
                        highestSpawns.Clear();
                    if (highestSpawns.Count == 0 || highestSpawns[0].priority == SpawnBuffer[i].priority)
                        highestSpawns.Add(SpawnBuffer[i]);
                    
                }
                SpawnPoint theChosenOne = highestSpawns[Game1.random.Next(highestSpawns.Count)];
                spawnSequence.Add(theChosenOne);
                SpawnBuffer.Remove(theChosenOne);
            }
            foreach (Platform p in levelElements)
            {
                p.Reset();
            }
            
        }

        /// <summary>
        /// Takes and removes the front point. Once every point has been taken, or the map has none,
        /// the list indexer throws until ResetSpawnSequence refills the sequence.
        /// </summary>
        public Vector2 GetRandomSpawn()
        {
            var spawn = this.spawnSequence[0].position;
            this.spawnSequence.RemoveAt(0);
            return spawn;
        }

        /// <summary>
        /// Scores each remaining point by its summed distance to all characters and returns the
        /// highest scorer without removing it. Ties keep the earlier point, and with no characters
        /// every score is 0, so the front point is returned.
        /// </summary>
        public Vector2 GetFarthestRespawn()
        {
            Vector2 respawn = this.spawnSequence[0].position;
            float maxScore = 0;
            foreach(SpawnPoint  p in this.spawnSequence)
            {
                float score = 0;
                foreach(AbstractCharacter a in CharacterManager.characters)
                {
                    // Spawn points lie on the z = 0 plane, while character positions are full 3D.
                    score += Vector3.Distance(new Vector3(p.position, 0), a.position);
                }
                if (score > maxScore)
                {
                    respawn = p.position;
                    maxScore = score;
                }
            }
            return respawn;
        }

        public void Update(GameTime gameTime)
        {
            int p = FpsCounter.StartProfile(new Color(1f, 0.7f, 0.7f), "Update Platforms", ProfileType.UPDATE);
            for (int i = levelElements.Count - 1; i >= 0; i--)
            {
                levelElements[i].Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            FpsCounter.EndProfile(p);
        }

        public void Draw()
        {
            if (Game1.graphics.IsHiDef)
            {
                // draw each model type using instancing
                int index = 0;
                foreach (var kvp in platformsByModel)
                {
                    GModel model = kvp.Key;
                    List<Platform> objects = kvp.Value;

                    // Only models with a single mesh made of a single part are instanced; any
                    // other model draws each of its static platforms individually.
                    if (model.model.Meshes.Count > 1 || 
                        model.model.Meshes[0].MeshParts.Count > 1)
                    {
                        // this geometry can't be instanced; draw the slow way
                        foreach (Platform p in objects)
                        {
                            // mercy and destructible platforms are drawn with the dynamic ones below
                            if (!p.Mercy && !p.Destructible)
                                p.Draw();
                        }
                    }
                    else
                    {
                        // instance the models
                        if (instanceTransformsPerModel[index] > 0)
                        {
                            // index selects the cached transform array that BuildInstanceData
                            // stored for this model.
                            Game1.graphics.DrawInstancedPlatformsCached(model, index, instanceTransformsPerModel[index]);
                        }
                    }

                    index++;
                }

                // draw things which have unique transforms normally
                for (int i = 0; i < this.dynamicPlatforms.Count; i++)
                {
                    // Mercy and Destructible platforms are drawn here on HiDef, with their current
                    // transforms.
                    this.dynamicPlatforms[i].Draw();
                }
            }
            else
            {
                // draw everything normally
                for (int i = 0; i < this.levelElements.Count; i++)
                {
                    // Without HiDef no transform cache exists, so every element of levelElements
                    // is drawn on its own.
                    this.levelElements[i].Draw();
                }
            }
        }

        /// <summary>
        /// Projects the map corners (-X, +Y) and (+X, -Y) to screen space using the camera
        /// matrices. It then outlines that rectangle with four 2-pixel cyan lines, drawing in the
        /// full viewport and restoring the viewport afterwards.
        /// </summary>
        public void DrawMapRectangle()
        {
            if (this.spriteBatch == null)
            {
                this.spriteBatch = new SpriteBatch(Game1.graphics.Device);
            }
            IndependentResolutionRendering.Resolution.FullViewport();
            Vector3 topLeft, botRight;
            Viewport vp = Game1.graphics.Device.Viewport;
            topLeft = vp.Project(
                new Vector3(-MapSize.X, MapSize.Y, 0f),
                levelManager.cameraManager.Projection,
                levelManager.cameraManager.View,
                Matrix.Identity);
            botRight = Game1.graphics.Device.Viewport.Project(
                new Vector3(MapSize.X, -MapSize.Y, 0f),
                levelManager.cameraManager.Projection,
                levelManager.cameraManager.View,
                Matrix.Identity);
            this.mapRectangle = new Rectangle(
                (int)topLeft.X, (int)topLeft.Y,
                (int)(botRight.X - topLeft.X), (int)(botRight.Y - topLeft.Y));
            this.spriteBatch.Begin();
            spriteBatch.Draw(pixel,
                new Rectangle(
                    mapRectangle.X, mapRectangle.Y,
                    2, mapRectangle.Height),
                Color.Cyan);
            spriteBatch.Draw(pixel,
                new Rectangle(
                    mapRectangle.X, mapRectangle.Y,
                    mapRectangle.Width, 2),
                Color.Cyan);
            spriteBatch.Draw(pixel,
                 new Rectangle(
                    mapRectangle.X + mapRectangle.Width, mapRectangle.Y,
                    2, mapRectangle.Height),
                Color.Cyan);
            spriteBatch.Draw(pixel,
                new Rectangle(
                    mapRectangle.X, mapRectangle.Y + mapRectangle.Height,
                    mapRectangle.Width, 2),
                Color.Cyan);
            this.spriteBatch.End();
            IndependentResolutionRendering.Resolution.ResetViewport();
        }
    }
}
