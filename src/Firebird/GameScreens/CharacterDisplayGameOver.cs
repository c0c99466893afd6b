/*
 * Draws one fighter's skinned model into an offscreen 512x512 render target and then stretches
 * that texture into a screen rectangle through the caller's sprite batch. The constructor sets up
 * the camera and the target and builds an animation player that loops the idle clip at reduced
 * speed. Update advances that player each frame. Draw renders the posed model through the graphics
 * helper's character and lighting steps, finalizes the target, and copies it to the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SkinnedModel;
using Talmevik;

namespace Firebird.GameScreens
{
    class CharacterDisplayGameOver
    {
        int meshRenderWidth
        {
            get
            {
                return 512;
            }
        }
        int meshRenderHeight
        {
            get
            {
                return 512;
            }
        }

        /// <summary>
        /// Only its width and height are used, as the viewport for rendering into the 512x512
        /// target.
        /// </summary>
        Rectangle renderBounds = new Rectangle(0, 0, 480, 465);
        RenderTarget2D renderTarget;
        /// <summary>
        /// Static, so every instance shares one camera and each new instance replaces it; every
        /// constructor builds it with the same size and matrices.
        /// </summary>
        static CameraManager renderCamera;

        private AnimationPlayer animationPlayer;
        Rectangle characterRect;
        string characterName;

        public CharacterDisplayGameOver(string characterName, Rectangle characterRect)
        {
            this.characterName = characterName;
            this.characterRect = characterRect;
            renderCamera = new CameraManager(meshRenderWidth, meshRenderHeight);
            // The view volume is 1000 units tall and the display aspect ratio times 750 wide
            // (about 1333 on a 16:9 display), with depth 0 to 2000, so the model placed at z =
            // 1000 sits mid-range.
            renderCamera.Projection = Matrix.CreateOrthographic(Game1.graphics.Device.DisplayMode.AspectRatio * 750, 1000, 0, 2000);
            // The camera sits at the origin looking down +Z with Y up, matching the model
            // placement in RenderCharacter.
            renderCamera.View = Matrix.CreateLookAt(new Vector3(0, 0, 0), new Vector3(0, 0, 1), Vector3.Up);
            // A 16-bit depth buffer is needed so the 3D model depth-tests correctly inside the
            // target.
            renderTarget = new RenderTarget2D(Game1.graphics.Device, meshRenderWidth, meshRenderHeight, false, SurfaceFormat.Color, DepthFormat.Depth16);

            string basePath = "Game/Character/" + characterName + "/";
            SkinningData idleAnimationData = Game1.graphics.GetModel(basePath + "mesh", basePath + "texture").skinningData;
            // Null skinning data leaves the player null; Update then does nothing and the model is
            // drawn with null skin transforms.
            if (idleAnimationData != null)
            {
                animationPlayer = new AnimationPlayer(idleAnimationData);
                animationPlayer.CreateAnimation("idle", (int)(Config.GetValue("AnimIdleStart")), (int)(Config.GetValue("AnimIdleEnd")), Config.GetValue("AnimIdleTransition"));

            }



            // Replaces the player built above with one that also has the pose clip and has the
            // idle clip started.
            UpdateAnimator(characterName);
        }

        public void Update(GameTime gameTime)
        {
            if (animationPlayer != null)
            {
                // Identity is passed as the root transform, so the clip animates in place.
                animationPlayer.Update(gameTime.ElapsedGameTime, Matrix.Identity);
            }
        }
        public void UnloadContent()
        {
            renderTarget.Dispose();
        }

        public void Draw(GameTime gameTime, SpriteBatch sb)
        {
            RenderCharacter(new Viewport(0, 0, renderBounds.Width, renderBounds.Height), sb, characterName, characterRect);
        }

        public void UpdateAnimator(string selChar)
        {
            SkinningData idleAnimationData = Game1.graphics.GetModel("Game/Character/" + selChar + "/mesh").skinningData;
            if (idleAnimationData != null)
            {
                animationPlayer = new AnimationPlayer(idleAnimationData);
               
                animationPlayer.CreateAnimation("idle", (int)(Config.GetValue("AnimIdleStart")), (int)(Config.GetValue("AnimIdleEnd")), Config.GetValue("AnimIdleTransition"));
                // Start and end frame are the same per-character config value, so this clip holds
                // a single frame; the key is the character name followed by "animPose".
                animationPlayer.CreateAnimation("pose", (int)(Config.GetValue(selChar + "animPose")), (int)(Config.GetValue(selChar + "animPose")), .01f);

                animationPlayer.StartClip("idle", true);
                // The idle clip plays at 60% of its normal rate.
                animationPlayer.Speed = .6f;

            }
        }

        private void RenderCharacter(Viewport viewport, SpriteBatch batch, string selectedCharacterName, Rectangle characterBounds)
        {
            // The GameTime built here has both total and elapsed time set to TimeSpan.MinValue,
            // not the frame's real time.
            Game1.graphics.StartDrawingCharacters(new GameTime(TimeSpan.MinValue, TimeSpan.MinValue), renderCamera, renderTarget, viewport);

            // The model is placed 760 units below the camera axis and 1000 units ahead, turned
            // half a turn about the vertical axis, at three times scale.
            Game1.graphics.DrawModel(Game1.graphics.GetModel("Game/Character/" + selectedCharacterName + "/mesh"),
                new Vector3((0), -760, 1000), // where
                Quaternion.CreateFromYawPitchRoll((float)Math.PI, 0, 0), // angle
                3, // scale
                animationPlayer != null ? animationPlayer.GetSkinTransforms() : null
                );


            Game1.graphics.StopDeferredStartLighting(); // done drawing characters

            // Same mesh, position, rotation, scale and skin transforms as the first draw; the two
            // calls must be changed together or the two passes will not line up.
            Game1.graphics.DrawModel(Game1.graphics.GetModel("Game/Character/" + selectedCharacterName + "/mesh"),
                           new Vector3((0), -760, 1000), // where
                           Quaternion.CreateFromYawPitchRoll((float)Math.PI, 0, 0), // angle
                           3, // scale
                           animationPlayer != null ? animationPlayer.GetSkinTransforms() : null
                           );


            Game1.graphics.FinalizePortrait(renderTarget);
            Game1.graphics.Device.Clear(Color.Black);
            IndependentResolutionRendering.Resolution.ResetViewport();

            // The whole 512x512 target is stretched into characterBounds, so a rectangle of
            // another shape distorts the portrait.
            batch.Draw(renderTarget, characterBounds, null, Color.White);
        }

    }
}
